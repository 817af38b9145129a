using System.Security.Cryptography;
using System.Text;
using System;

namespace GalvoRia.Users.BaseTypes
{
	/// <summary>
	/// Ведет преобразование пароля перед записью в базу данных
	/// </summary>
	public class PasswordHelper
	{
		/// <summary>
		/// The hashed form is always 24 Base64 characters from the 16-byte digest. When false,
		/// Password is returned unchanged.
		/// </summary>
		public static string ConvertPassword(string Password, bool ManualPassword = true)
		{
			return 
				ManualPassword ? Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Password))): 
				Password;
		}
	
	}
}
