/*
 * Edits polyscreen settings by wrapping a settings model. The three flags pass straight through,
 * while the eight numeric settings are exposed as strings so that a field can be blank during
 * editing. Each numeric property keeps a backing string for what was typed, but whenever that
 * string is non-empty the getter returns the number held in the model, so only blank or numeric
 * text reaches the view. The two monitor numbers are shown one higher than they are stored.
 * ValidateProperty checks the shown text against fixed ranges and records errors through the base
 * class.
 */
using System;
using IntellectModels.ConfigModels;

namespace IntellectGuiHost.Config.ViewModels
{
    public class PolyscreenSettingsViewModel : BaseViewModelWithValidation
    {
        #region Поля

        /// <summary>
        /// Settings object that every setter writes numbers into directly; blank or invalid text
        /// never reaches it.
        /// </summary>
        readonly PolyscreenSettings _model;
        /// <summary>
        /// Backing strings: non-empty means the model's number is shown, and empty or null means
        /// the field is shown blank.
        /// </summary>
        private string _fullScreenMonitor;
        private string _autoArrangeMonitor;
        private string _autoArrangeMaxNumX;
        private string _autoArrangeMaxNumY;
        private string _autoArrangeTop;
        private string _autoArrangeLeft;
        private string _autoArrangeWidth;
        private string _autoCloseTime;

        #endregion

        public PolyscreenSettingsViewModel(PolyscreenSettings model)
        {
            _model = model;
            // The strings start as the raw model numbers, with no offset on the monitor fields.
            // After this only their emptiness matters, since the getters read the numbers from the
            // model.
            _autoArrangeLeft = _model.AutoArrangeLeft.ToString();
            _autoArrangeMaxNumX = _model.AutoArrangeMaxNumX.ToString();
            _autoArrangeMaxNumY = _model.AutoArrangeMaxNumY.ToString();
            _autoArrangeMonitor = _model.AutoArrangeMonitor.ToString();
            _autoArrangeTop = _model.AutoArrangeTop.ToString();
            _fullScreenMonitor = _model.FullScreenMonitor.ToString();
            _autoArrangeWidth = _model.AutoArrangeWidth.ToString();
            _autoCloseTime = _model.AutoCloseTime.ToString();
        }

        public bool StayOnTop
        {
            get { return _model.StayOnTop; }
            set
            {
                // Equal values return early, so no change notification is raised.
                if (value == _model.StayOnTop) return;
                _model.StayOnTop = value;
                OnPropertyChanged(nameof(StayOnTop));
            }
        }

        public bool SaveAspectRatio
        {
            get { return _model.SaveAspectRatio; }
            set
            {
                // Writes straight to the model and, as with StayOnTop, notifies only on a real
                // change.
                if (value == _model.SaveAspectRatio) return;
                _model.SaveAspectRatio = value;
                OnPropertyChanged(nameof(SaveAspectRatio));
            }
        }

        public bool AutoArrangeEnabled
        {
            get { return _model.AutoArrangeEnabled; }
            set
            {
                if (value == _model.AutoArrangeEnabled) return;
                _model.AutoArrangeEnabled = value;
                OnPropertyChanged(nameof(AutoArrangeEnabled));
            }
        }

        public string FullScreenMonitor
        {
            get
            {
                // Shows the stored zero-based monitor one higher: a model value of 0 is shown as
                // "1".
                if (!String.IsNullOrEmpty(_fullScreenMonitor))
                    return (_model.FullScreenMonitor + 1).ToString();

                // Null or empty backing text is returned as is, so a cleared field stays blank
                // even though the model still holds a number.
                return _fullScreenMonitor;
            }
            set
            {
                int result;
                // Parsed text is stored one lower. For example, typing "3" puts 2 in the model,
                // and the getter shows "3" again.
                if (Int32.TryParse(value, out result))
                {
                    int resultToModel = result - 1;
                    // Returns only when both the model number and the typed text match. Typing
                    // "03" after "3" therefore updates the backing string and notifies, and the
                    // getter then shows "3".
                    if (_model.FullScreenMonitor == resultToModel && String.Equals(_fullScreenMonitor, value))
                        return;
                    _fullScreenMonitor = value;
                    _model.FullScreenMonitor = resultToModel;
                    OnPropertyChanged(nameof(FullScreenMonitor));
                    return;
                }
                

                // Blank text clears only the backing string and leaves the model's last number in
                // place; other text that does not parse is ignored without notification.
                if (String.IsNullOrEmpty(value))
                {
                    _fullScreenMonitor = value;
                    // Notifies even though the model is unchanged, so the view refreshes to blank.
                    OnPropertyChanged(nameof(FullScreenMonitor));
                }
            }
        }

        public string AutoArrangeMonitor
        {
            get
            {
                // Uses the same one-higher display as FullScreenMonitor: model 4 is shown as "5".
                if (!String.IsNullOrEmpty(_autoArrangeMonitor))
                    return (_model.AutoArrangeMonitor + 1).ToString();

                return _autoArrangeMonitor;
            }
            set
            {
                int result;
                if (Int32.TryParse(value, out result))
                {
                    // Typed text minus one goes to the model; for example, "1" stores 0.
                    int resultToModel = result - 1;
                    if (_model.AutoArrangeMonitor == resultToModel && String.Equals(_autoArrangeMonitor, value))
                        return;
                    _autoArrangeMonitor = value;
                    _model.AutoArrangeMonitor = resultToModel;
                    OnPropertyChanged(nameof(AutoArrangeMonitor));
                    return;
                }


                // Blank text makes the field show blank while the model keeps its number.
                if (String.IsNullOrEmpty(value))
                {
                    _autoArrangeMonitor = value;
                    OnPropertyChanged(nameof(AutoArrangeMonitor));
                }
            }
        }

        public string AutoArrangeMaxNumX
        {
            get
            {
                // No offset here: the model number is shown as it is.
                if (!String.IsNullOrEmpty(_autoArrangeMaxNumX))
                    return _model.AutoArrangeMaxNumX.ToString();

                return _autoArrangeMaxNumX;
            }
            set
            {
                int result;
                if (Int32.TryParse(value, out result))
                {
                    // Skips only when both the number and the typed text are unchanged.
                    if (_model.AutoArrangeMaxNumX == result && String.Equals(_autoArrangeMaxNumX, value))
                        return;
                    _autoArrangeMaxNumX = value;
                    _model.AutoArrangeMaxNumX = result;
                    OnPropertyChanged(nameof(AutoArrangeMaxNumX));
                    return;
                }


                // Blank input empties the field, and ValidateProperty then reports it as an
                // empty-field error.
                if (String.IsNullOrEmpty(value))
                {
                    _autoArrangeMaxNumX = value;
                    OnPropertyChanged(nameof(AutoArrangeMaxNumX));
                }
            }
        }

        public string AutoArrangeMaxNumY
        {
            get
            {
                // Follows the same pattern as AutoArrangeMaxNumX, with its own model field and
                // backing string.
                if (!String.IsNullOrEmpty(_autoArrangeMaxNumY))
                    return _model.AutoArrangeMaxNumY.ToString();

                return _autoArrangeMaxNumY;
            }
            set
            {
                int result;
                if (Int32.TryParse(value, out result))
                {
                    // Both checks are needed because the backing string and the model can disagree
                    // after a blank entry. Typing the old number back refills the field, because
                    // the model matches but the backing text does not.
                    if (_model.AutoArrangeMaxNumY == result && String.Equals(_autoArrangeMaxNumY, value))
                        return;
                    _autoArrangeMaxNumY = value;
                    _model.AutoArrangeMaxNumY = result;
                    OnPropertyChanged(nameof(AutoArrangeMaxNumY));
                    return;
                }


                if (String.IsNullOrEmpty(value))
                {
                    _autoArrangeMaxNumY = value;
                    OnPropertyChanged(nameof(AutoArrangeMaxNumY));
                }
            }
        }

        public string AutoArrangeTop
        {
            get
            {
                // Shows the model's top position. Parsed text such as "-5" is still stored, and
                // only validation rejects it for being below 0.
                if (!String.IsNullOrEmpty(_autoArrangeTop))
                    return _model.AutoArrangeTop.ToString();

                return _autoArrangeTop;
            }
            set
            {
                int result;
                if (Int32.TryParse(value, out result))
                {
                    // A value equal to the model but different from the backing text still goes
                    // through and notifies.
                    if (_model.AutoArrangeTop == result && String.Equals(_autoArrangeTop, value))
                        return;
                    _autoArrangeTop = value;
                    _model.AutoArrangeTop = result;
                    OnPropertyChanged(nameof(AutoArrangeTop));
                    return;
                }


                if (String.IsNullOrEmpty(value))
                {
                    _autoArrangeTop = value;
                    OnPropertyChanged(nameof(AutoArrangeTop));
                }
            }
        }

        public string AutoArrangeLeft
        {
            get
            {
                if (!String.IsNullOrEmpty(_autoArrangeLeft))
                    return _model.AutoArrangeLeft.ToString();

                return _autoArrangeLeft;
            }
            set
            {
                int result;
                if (Int32.TryParse(value, out result))
                {
                    // Repeated text with an unchanged number returns before notifying.
                    if (_model.AutoArrangeLeft == result && String.Equals(_autoArrangeLeft, value))
                        return;
                    _autoArrangeLeft = value;
                    _model.AutoArrangeLeft = result;
                    OnPropertyChanged(nameof(AutoArrangeLeft));
                    return;
                }


                if (String.IsNullOrEmpty(value))
                {
                    _autoArrangeLeft = value;
                    OnPropertyChanged(nameof(AutoArrangeLeft));
                }
            }
        }

        public string AutoArrangeWidth
        {
            get
            {
                // Width is read back from the model, so text like "+40" shows as "40" once it is
                // set.
                if (!String.IsNullOrEmpty(_autoArrangeWidth))
                    return _model.AutoArrangeWidth.ToString();

                return _autoArrangeWidth;
            }
            set
            {
                int result;
                if (Int32.TryParse(value, out result))
                {
                    if (_model.AutoArrangeWidth == result && String.Equals(_autoArrangeWidth, value))
                        return;
                    _autoArrangeWidth = value;
                    _model.AutoArrangeWidth = result;
                    OnPropertyChanged(nameof(AutoArrangeWidth));
                    return;
                }


                if (String.IsNullOrEmpty(value))
                {
                    _autoArrangeWidth = value;
                    OnPropertyChanged(nameof(AutoArrangeWidth));
                }
            }
        }

        public string AutoCloseTime
        {
            get
            {
                // The close time is read back from the model, like the other plain numeric fields.
                if (!String.IsNullOrEmpty(_autoCloseTime))
                    return _model.AutoCloseTime.ToString();

                return _autoCloseTime;
            }
            set
            {
                int result;
                if (Int32.TryParse(value, out result))
                {
                    if (_model.AutoCloseTime == result && String.Equals(_autoCloseTime, value))
                        return;
                    _autoCloseTime = value;
                    _model.AutoCloseTime = result;
                    OnPropertyChanged(nameof(AutoCloseTime));
                    return;
                }

                // Text that fails to parse, such as "1.5" or a number beyond the int range, leaves
                // both the field and the model as they were.
                if (String.IsNullOrEmpty(value))
                {
                    _autoCloseTime = value;
                    OnPropertyChanged(nameof(AutoCloseTime));
                }
            }
        }

        /// <summary>
        /// Runs the per-property check for each of the eight numeric fields; the three flags are
        /// not validated.
        /// </summary>
        public override void ValidateAll()
        {
            ValidateProperty(nameof(AutoCloseTime));
            ValidateProperty(nameof(AutoArrangeWidth));
            ValidateProperty(nameof(AutoArrangeLeft));
            ValidateProperty(nameof(AutoArrangeTop));
            ValidateProperty(nameof(AutoArrangeMaxNumY));
            ValidateProperty(nameof(AutoArrangeMaxNumX));
            ValidateProperty(nameof(AutoArrangeMonitor));
            ValidateProperty(nameof(FullScreenMonitor));
        }

        protected override void ValidateProperty(string propertyName)
        {
            // Old errors for the property are cleared first, so each call leaves only the errors
            // it finds now.
            ClearValidationErrors(propertyName);
            var hasError = false;
            switch (propertyName)
            {
                case nameof(AutoCloseTime):
                    // Reads the getter, so a non-empty field always holds the model's number as
                    // text and the parse succeeds; only the range check can fail.
                    if (String.IsNullOrEmpty(AutoCloseTime))
                    {
                        hasError = true;
                        // A blank field gets only the empty-field message and no range check.
                        AddValidationError(propertyName, "Значение поля не должно быть пустым");
                    }
                    else
                    {
                        int result;
                        // Accepted close times run from 1 to 3600 inclusive; 0 or 3601 add the
                        // range error.
                        if (Int32.TryParse(AutoCloseTime, out result) && result >= 1 && result <= 3600)
                            break;
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля должно быть в диапазоне от 1 до 3600");
                    }
                    break;
                case nameof(AutoArrangeWidth):
                    if (String.IsNullOrEmpty(AutoArrangeWidth))
                    {
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля не должно быть пустым");
                    }
                    else
                    {
                        int result;
                        // Width must be 20 to 100; for example, 19 fails and 100 passes.
                        if (Int32.TryParse(AutoArrangeWidth, out result) && result >= 20 && result <= 100)
                            break;
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля должно быть в диапазоне от 20 до 100");
                    }
                    break;
                case nameof(AutoArrangeLeft):
                    if (String.IsNullOrEmpty(AutoArrangeLeft))
                    {
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля не должно быть пустым");
                    }
                    else
                    {
                        int result;
                        // The left offset accepts 0 to 50 inclusive.
                        if (Int32.TryParse(AutoArrangeLeft, out result) && result >= 0 && result <= 50)
                            break;
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля должно быть в диапазоне от 0 до 50");
                    }
                    break;
                case nameof(AutoArrangeTop):
                    if (String.IsNullOrEmpty(AutoArrangeTop))
                    {
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля не должно быть пустым");
                    }
                    else
                    {
                        int result;
                        // The top offset uses the same 0 to 50 range as the left offset.
                        if (Int32.TryParse(AutoArrangeTop, out result) && result >= 0 && result <= 50)
                            break;
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля должно быть в диапазоне от 0 до 50");
                    }
                    break;
                case nameof(AutoArrangeMaxNumY):
                    if (String.IsNullOrEmpty(AutoArrangeMaxNumY))
                    {
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля не должно быть пустым");
                    }
                    else
                    {
                        int result;
                        // The Y count must be 1 to 99.
                        if (Int32.TryParse(AutoArrangeMaxNumY, out result) && result >= 1 && result <= 99)
                            break;
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля должно быть в диапазоне от 1 до 99");
                    }
                    break;
                case nameof(AutoArrangeMaxNumX):
                    if (String.IsNullOrEmpty(AutoArrangeMaxNumX))
                    {
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля не должно быть пустым");
                    }
                    else
                    {
                        int result;
                        if (Int32.TryParse(AutoArrangeMaxNumX, out result) && result >= 1 && result <= 99)
                            break;
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля должно быть в диапазоне от 1 до 99");
                    }
                    break;
                case nameof(AutoArrangeMonitor):
                    if (String.IsNullOrEmpty(AutoArrangeMonitor))
                    {
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля не должно быть пустым");
                    }
                    else
                    {
                        int result;
                        // The getter adds one, so the shown range of 1 to 9 allows model values of
                        // 0 to 8.
                        if (Int32.TryParse(AutoArrangeMonitor, out result) && result >= 1 && result <= 9)
                            break;
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля должно быть в диапазоне от 1 до 9");
                    }
                    break;
                case nameof(FullScreenMonitor):
                    if (String.IsNullOrEmpty(FullScreenMonitor))
                    {
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля не должно быть пустым");
                    }
                    else
                    {
                        int result;
                        // Applies the same 1 to 9 check to the shown value; a model value of 9 is
                        // shown as "10" and fails.
                        if (Int32.TryParse(FullScreenMonitor, out result) && result >= 1 && result <= 9)
                            break;
                        hasError = true;
                        AddValidationError(propertyName, "Значение поля должно быть в диапазоне от 1 до 9");
                    }
                    break;
            }

            // ErrorsChanged is raised only when this call found an error.
            if (hasError) RaiseErrorsChanged(propertyName);
        }
    }
}
