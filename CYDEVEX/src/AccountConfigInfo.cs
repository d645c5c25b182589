using System;
using System.IO;
using CYDEVEXDemo_CSharp;

namespace CYDEVEX
{
	/// <summary>
	/// This is a class represents a account config info.
	/// </summary>
	public class AccountConfigInfo
	{
        private string configFileName = AppDomain.CurrentDomain.BaseDirectory + "config.txt";


        /// <summary>
        /// Tags for app.
        /// </summary>
		public string appToken = "YOUR_APP_TOKEN";
		public string appKey = "YOUR_APP_KEY";

        /// <summary>
        /// Username.
        /// </summary>
        public string username = "00000000";

		/// <summary>
		/// Contacts list.
		/// </summary>
		public string contactsList = "";

		/// <summary>
		/// Log level.
		/// </summary>
		public int logLevel = 0;

		/// <summary>
		/// Login type.
		/// </summary>
		public LoginAuthType authType = LoginAuthType.LoginAuthType_NormalAuth;

		/// <summary>
		/// Password.
		/// </summary>
        public string password = "";


		/// <summary>
		/// This is a constructor that initializes a account configuration info.
		/// </summary>
		public AccountConfigInfo()
		{
		}


        /// <summary>
        /// This method will read config file.
        /// </summary>
		public void readConfigFile()
		{
			// When the file is absent, every field keeps its default.
			if (File.Exists(this.configFileName))
			{
				FileStream fs = new FileStream(this.configFileName, FileMode.Open);
				StreamReader sr = new StreamReader(fs);
				sr.BaseStream.Seek(0, SeekOrigin.Begin);
				string stRead = sr.ReadLine();
				while (stRead != null)
				{
					// Blank lines, lines starting with # (comments) and lines without '=' are skipped.
					if (stRead != "" && !stRead.StartsWith("#") && stRead.Contains("="))
					{
						// Every '=' splits, so a value keeps only the text between the first and
						// second '='; key and value are compared untrimmed, so spaces around '='
						// stop a match.
						string[] keyValues = stRead.Split(new char[] { '=' });
						// Keys are case-sensitive; unknown keys are ignored, and a repeated key
						// leaves its last value.
						if (keyValues[0] == "appToken")
						{
							this.appToken = keyValues[1];
						}
						else if(keyValues[0] == "appKey")
						{
							this.appKey = keyValues[1];
						}
						else if (keyValues[0] == "contacts")
						{
							this.contactsList = keyValues[1];
						}
						else if (keyValues[0] == "logLevel")
						{
							String level = keyValues[1];
							// A bad logLevel is reported on the console and leaves the previous
							// value in place instead of stopping the read.
							try
							{
								this.logLevel = System.Convert.ToInt32(level);
							}
							catch (System.FormatException)
							{
								Console.WriteLine("Input string is not a sequence of digits.");
							}
							catch (System.OverflowException)
							{
								Console.WriteLine("The number cannot fit in an Int32.");
							}
						}
					}
					stRead = sr.ReadLine();
				}
				// The reader is closed before the stream it wraps.
				sr.Close();
				sr.Dispose();
				fs.Close();
				fs.Dispose();
			}
		}
	}
}
