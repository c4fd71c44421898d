// Stand-in for the maker's ElredorEPLibrary: the ConfigurationManager members the tool calls, with plain-text passwords.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ElredorEPLibrary
{
	/// <summary>
	/// Reads the passwords of a settings file such as EPBatchFacility.xml, each stored for a login under a key.
	/// </summary>
	class ConfigurationManager
	{
		#region Private Members

		XDocument settings;

		#endregion

		#region Public Members

		/// <summary>
		/// The one instance the program shares.
		/// </summary>
		public static ConfigurationManager Instance { get; } = new ConfigurationManager();

		/// <summary>
		/// Loads the settings file at the given path.
		/// </summary>
		public void Initialize(string path)
		{
			settings = XDocument.Load(path);
		}

		/// <summary>
		/// Returns the password stored for the login under the key.
		/// </summary>
		public string PasswordForKey(string login, string key)
		{
			XElement password = settings.Root.Elements("Password")
				.FirstOrDefault(each => (string)each.Attribute("login") == login && (string)each.Attribute("key") == key);
			return password?.Value ?? throw new KeyNotFoundException($"No password for {login} under key {key}");
		}

		#endregion
	}
}
