/*
 * Keeps per-property validation messages in one map and exposes them through INotifyDataErrorInfo
 * so WPF bindings can show them. Derived classes fill the map in ValidateProperty using the
 * protected add and clear helpers. RaisePropertyChanged ties validation to each property
 * notification: it validates first, then announces HasErrors, then the property itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IntellectGuiHost.Config.ViewModels
{
    public abstract class BaseViewModelWithValidation : BaseViewModel, IValidatable, INotifyDataErrorInfo
    {
        readonly Dictionary<string, List<string>> _validationErrorMap = new Dictionary<string, List<string>>();


        #region INotifyDataErrorInfo

        public IEnumerable GetErrors(string propertyName)
        {
            // A null or empty name asks for the errors of the whole object, so the messages of all
            // properties are flattened into one sequence.
            if (string.IsNullOrEmpty(propertyName))
            {
                return _validationErrorMap.Values.SelectMany(x => x);
            }

            List<string> errors;
            if (!_validationErrorMap.TryGetValue(propertyName, out errors))
            {
                return Enumerable.Empty<string>();
            }
            return errors;
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public virtual bool HasErrors
        {
            get { return _validationErrorMap.Any(x => x.Value.Count > 0); }
        }

        /// <summary>
        /// A key is only created together with its first message and is removed whole, so a present
        /// key always holds at least one error.
        /// </summary>
        public bool PropertyHasErrors(string propertyName)
        {
            return _validationErrorMap.ContainsKey(propertyName);
        }

        #endregion

        #region Methods

        protected void ClearValidationErrors()
        {
            _validationErrorMap.Clear();
        }

        protected void ClearValidationErrors(string propertyName)
        {
            _validationErrorMap.Remove(propertyName);
        }

        protected void AddValidationError(string propertyName, string errorMessage)
        {
            List<string> errors;
            if (!_validationErrorMap.TryGetValue(propertyName, out errors))
                _validationErrorMap[propertyName] = new List<string> { errorMessage };
            else
                errors.Add(errorMessage);
        }

        protected void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Раздельно вызываем проверку и само событие 
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void RaisePropertyChanged(string propertyName)
        {
            // Validation runs before the notifications so that bindings reading HasErrors or
            // GetErrors in response already see the updated map.
            ValidateProperty(propertyName);
            base.RaisePropertyChanged("HasErrors");
            base.RaisePropertyChanged(propertyName);
        }

        protected bool CheckErrors(List<string> properties)
        {
            if (properties == null)
                return false;
            // True if any listed property currently has an entry in the map; a null list yields
            // false.
            return properties.Any((x) => _validationErrorMap.TryGetValue(x, out var _));
        }

        public abstract void ValidateAll();

        protected abstract void ValidateProperty(string propertyName);

        #endregion
    }
}
