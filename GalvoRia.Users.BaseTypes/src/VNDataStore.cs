using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace GalvoRia.Users.BaseTypes
{
	/// <summary>
	/// Локальное хранилище данных пользователей системы видеонаблюдения
	/// </summary>
	[Serializable]
	public class VNDataStore : IDisposable
	{
		#region Частные поля и константы
		/// <summary>
		/// Отсортированный по ключу список пар ключ-значение для хранения информации о пользователях системы видеонаблюдения
		/// </summary>
		private SortedDictionary<string, UserData> _store = new SortedDictionary<string, UserData>();

		private byte[] _polyscreenShapes = null;

		#endregion

		#region Конструктор
		/// <summary>
		/// Конструктор с установкой начальных значений
		/// </summary>
		public VNDataStore()
		{
		}

		/// <summary>
		/// Конструктор с инициализацией
		/// </summary>
		/// <param name="buf">Бинарные данные хранилища</param>
		/// <param name="version">Версия настроек</param>
		public VNDataStore(byte[] buf, int version)
			: this()
		{
			if (buf == null)
				return;
			try
			{
				using (MemoryStream inputStream = new MemoryStream(buf))
				{
					BinaryReader inputReader = new BinaryReader(inputStream);

					int cnt = inputReader.ReadInt32();
					if (cnt > 0)
					{
						_store.Clear();
						for (int i = 0; i < cnt; ++i)
						{
							UserData user = new UserData(inputReader, version);
							_store.Add(user.Login, user);
						}
					}
				}
			}
			catch
			{
			}
		}

		#endregion

		#region Свойства
		/// <summary>
		/// Хранилище данных пользователей системы видеонаблюдения
		/// </summary>
		[XmlArrayItem(typeof(UserData))]
		public UserData[] Store
		{
			get
			{
				return _store != null ? _store.Values.ToArray() : new UserData[] { };
			}
			set
			{
				foreach (UserData user in value)
				{
					_store[user.Login] = user;
				}
			}
		}

		public UserData Get(string strLogin)
		{
			return _store[strLogin];
		}

		public bool Remove(string strLogin)
		{
			return _store.Remove(strLogin);
		}

		public void CreateUserData(UserData userData)
		{
			if (_store.ContainsKey(userData.Login))
				throw new Exception("Дубликат логина!");
			_store.Add(userData.Login, userData);
		}

		public UserData this[string strLogin]
		{
			get
			{
				if (_store.ContainsKey(strLogin))
					return _store[strLogin];
				else
					return null;
			}
			set
			{
				_store[value.Login] = value;
			}
		}

		/// <summary>
		/// Фигуры полиэкрана в бинарном виде
		/// </summary>
		[XmlArrayItem(typeof(byte))]
		public byte[] PolyscreenShapes
		{
			get
			{
				return _polyscreenShapes;
			}
			set
			{
				_polyscreenShapes = value;
			}
		}

		/// <summary>
		/// Хранилище данных пользователей системы видеонаблюдения в текстовом виде
		/// </summary>
		public override string ToString()
		{
			string res = "";

			XmlSerializer xmlSerializer = new XmlSerializer(typeof(VNDataStore));
			try
			{
				using (MemoryStream mStrm = new MemoryStream())
				{
					xmlSerializer.Serialize(mStrm, this);
					res = System.Text.Encoding.UTF8.GetString(mStrm.ToArray());
				}
			}
			catch
			{
			}
			return res;
		}

		/// <summary>
		/// Хранилище данных пользователей системы видеонаблюдения в бинарном виде
		/// </summary>
		/// <returns>Массив байтов</returns>
		public byte[] ToByteArray()
		{
			byte[] res = null;

			using (MemoryStream outputStream = new MemoryStream())
			{
				BinaryWriter outputWriter = new BinaryWriter(outputStream);

				int cnt = Store.Count();
				outputWriter.Write(cnt);
				foreach (UserData user in Store)
					user.WriteUserData(outputWriter);

				res = outputStream.ToArray();
			}
			return res;
		}
		#endregion

		#region Методы
		/// <summary>
		/// Проверка на равенство данных
		/// </summary>
		/// <param name="obj">хранилище данных пользователей</param>
		/// <returns>Результат проверки</returns>
		public override bool Equals(object obj)
		{
			VNDataStore other = obj as VNDataStore;
			if (other == null)
				return false;

			if (other.Store.Length != Store.Length)
				return false;

			if (other.PolyscreenShapes == null)
			{
				if (PolyscreenShapes != null)
					return false;
			}
			else
			{
				if (PolyscreenShapes == null || !other.PolyscreenShapes.SequenceEqual(PolyscreenShapes))
					return false;
			}


			foreach (UserData otherUser in other.Store)
			{
				var user = this[otherUser.Login];
				if(user == null)
					return false;
				if (!user.Equals(otherUser))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Генерация HASH кода объектов
		/// </summary>
		/// <returns>HASH код</returns>
		/// <remarks>Переопределен для правильного ведения фильтра</remarks>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			PolyscreenShapes = null;

			foreach (UserData data in Store)
			{
				data.Dispose();
			}
			_store.Clear();
			_store = null;
		}

		#endregion
	}
}
