/*
 * A console check for whether one cube's structure or data still needs a sync. It prints the
 * outcome and returns it as the process exit code. Main checks the argument count, builds the
 * object and calls GetStatus, then maps the code to a message. GetStatus reads credentials from a
 * configuration file beside the executable. Under the first login it runs two flag-count queries,
 * and if no structure change is flagged it compares current-time members read under the second
 * login. The static cube name lets Main print it even when construction fails.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace QuavoVel
{
	class QuartzSyncStatus
	{
		#region Private Enum

		/// <summary>
		/// Negative values mean no answer was reached, and 9000 to 9003 are real outcomes; Main
		/// returns the chosen value as the exit code.
		/// </summary>
		private enum ReturnCode
		{
			ARGUMENT_MISSING = -9002, // Argument(s) not passed into the program.
			CANNOT_DETERMINE = -9001,
			NO_SYNC_PENDING = 9000, // No sync is pending.
			STRUCTURE_AND_DATA_SYNC_PENDING = 9001, //Structure and Data sync pending.
			STRUCTURE_SYNC_PENDING = 9002, // Structure sync pending.
			DATA_SYNC_PENDING = 9003 // Data sync is pending.
		};

		#endregion

		#region Private Members

		/// <summary>
		/// Kept static so Main can still print it after an exception; it stays empty when the
		/// argument check fails, giving "[]".
		/// </summary>
		static string cubeName = string.Empty;
		readonly string currentTimeFoundation = "SELECT cur_time_memb_key FROM   pf_md_dimlevel WHERE  cur_time_memb_key IS NOT NULL";
		/// <summary>
		/// Member names read by this query are compared with the other query's keys after their
		/// leading 'T' characters are stripped.
		/// </summary>
		readonly string currentTimeQuartz = "SELECT memb_name FROM   at_au_tmcur ";
		readonly string configurationPath = string.Empty;
		readonly string dataSource = string.Empty;
		readonly string foundationLogin = string.Empty;
		readonly string quartzLogin = string.Empty;

		#endregion

		#region Private Constructor

		/// <summary>
		/// Arguments are read by position and trimmed; ArgsValid has already ensured that exactly
		/// four exist.
		/// </summary>
		private QuartzSyncStatus(string[] args)
		{
			foundationLogin = args[0].Trim();
			quartzLogin = args[1].Trim();
			dataSource = args[2].Trim();
			cubeName = args[3].Trim();

			// The configuration is looked up in the entry assembly's folder, not the working
			// directory.
			string location = Assembly.GetEntryAssembly().Location;
			FileInfo executingFileInfo = new FileInfo(location);
			string currentPath = executingFileInfo.Directory.ToString();
			configurationPath = Path.Combine(currentPath, "EPBatchFacility.xml");
		}

		#endregion

		#region Private Methods

		private int GetStatus()
		{
			// Return value.
			int returnCode = (int)ReturnCode.NO_SYNC_PENDING;

			// Initialize configurations by explicitly specifying the path.
			ElredorEPLibrary.ConfigurationManager cm = ElredorEPLibrary.ConfigurationManager.Instance;
			cm.Initialize(configurationPath);

			// Get encrypted credentials.
			string foundationPassword = cm.PasswordForKey(foundationLogin, foundationLogin);
			string connectionString = $"Data Source={dataSource};User ID={foundationLogin};Password={foundationPassword}";
			OracleConnection conn = new OracleConnection(connectionString);

			try
			{
				conn.Open();
				OracleCommand cmd = conn.CreateCommand();

				// Check first if there is a pending data sync.
				cmd.CommandText = "SELECT COUNT(*) FROM PF_SYS_CUBEMEASSTATUS WHERE CUBE_NAME=:cubeName AND CUBE_FACTS_UPDATED_F='Y'";
				// This parameter stays attached and also binds :cubeName in the structure query
				// below; it is cleared only before the time query, which has no bind variables.
				cmd.Parameters.Add(new OracleParameter("cubeName", cubeName));

				bool dataPending = false;
				object scalar = cmd.ExecuteScalar();
				if (scalar != null)
				{
					int result = Convert.ToInt32(scalar);
					if (result > 0) dataPending = true;
				}

				// Check for pending structure syncs.
				cmd.CommandText = 
					"SELECT COUNT(*) FROM PF_SYS_CUBESTATUS WHERE CUBE_NAME=:cubeName    AND (CUBE_DIMS_UPDATED_F='Y'        OR CUBE_MEMBS_UPDATED_F='Y'        OR CUBE_MEMBS_ADDED_F='Y')";

				bool structurePending = false;
				scalar = cmd.ExecuteScalar();
				if (scalar != null)
				{
					int result = Convert.ToInt32(scalar);
					if (result > 0)
					{
						structurePending = true;
						// A flagged structure change also marks data as pending, so this case
						// always ends as STRUCTURE_AND_DATA_SYNC_PENDING.
						dataPending = true;
					}
				}

				// Check current time.
				if (!structurePending)
				{
					// The time comparison runs only when no structure flag was set, and it
					// switches to the second login before reading.
					cmd.Parameters.Clear();
					cmd.CommandText = currentTimeFoundation;
					OracleDataReader reader = cmd.ExecuteReader();
					List<string> foundationCurTime = new List<string>();
					while (reader.Read())
					{
						foundationCurTime.Add(reader["cur_time_memb_key"].ToString());
					}

					// Log off epConnection.
					conn.Close();

					// Get encrypted credentials.
					string quartzPassword = cm.PasswordForKey(quartzLogin, cubeName);
					connectionString = $"Data Source={dataSource};User ID={quartzLogin};Password={quartzPassword}";
					conn = new OracleConnection(connectionString);

					conn.Open();
					cmd = conn.CreateCommand();

					cmd.CommandText = currentTimeQuartz;
					reader = cmd.ExecuteReader();
					List<string> quartzCurTime = new List<string>();
					while (reader.Read())
					{
						// TrimStart removes every leading 'T', so "T12" and "TT12" both become
						// "12".
						quartzCurTime.Add(reader["memb_name"].ToString().TrimStart('T'));
					}

					// Only values missing from the first list count; extra values there are
					// ignored, and an empty second list leaves structurePending false.
					foreach (string each in quartzCurTime)
					{
						if (!foundationCurTime.Contains(each))
						{
							structurePending = true;
							break;
						}
					}
				}

				// Compute the return code.
				if (dataPending)
				{
					// For example, a data flag with matching times and no structure flag gives
					// 9003.
					if (structurePending)
						returnCode = (int)ReturnCode.STRUCTURE_AND_DATA_SYNC_PENDING;
					else
						returnCode = (int)ReturnCode.DATA_SYNC_PENDING;
				}
				else
					if (structurePending)
					returnCode = (int)ReturnCode.STRUCTURE_SYNC_PENDING;

			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				// Any failure, such as a login, query or conversion error, is reported as
				// CANNOT_DETERMINE.
				returnCode = (int)ReturnCode.CANNOT_DETERMINE;
			}
			finally
			{
				// This closes whichever connection conn points to at that moment, which is the
				// second one if the time check ran.
				conn.Close();
			}

			return returnCode;
		}

		static bool ArgsValid(string[] args)
		{
			// Only the count is checked, so empty or blank arguments still pass.
			return args.Length == 4;
		}

		#endregion

		#region Main

		static int Main(string[] args)
		{
			// Return value.
			int returnCode = (int)ReturnCode.NO_SYNC_PENDING;

			if (!ArgsValid(args))
			{
				returnCode = (int)ReturnCode.ARGUMENT_MISSING;
			}
			else
			{
				try
				{
					// Exceptions from the constructor, such as a missing entry assembly, are also
					// caught here.
					QuartzSyncStatus syncStatus = new QuartzSyncStatus(args);
					returnCode = syncStatus.GetStatus();
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
					returnCode = (int)ReturnCode.CANNOT_DETERMINE;
				}
			}

			string cubeInBracket = "[" + cubeName + "]";

			switch (returnCode)
			{
				case (int)ReturnCode.ARGUMENT_MISSING:
					Console.WriteLine("Usage: [foundation user] [quartz user] [data source] [cube name]");
					break;
				case (int)ReturnCode.NO_SYNC_PENDING:
					Console.WriteLine("Quartz Cube structure and data is in sync " + cubeInBracket);
					break;
				case (int)ReturnCode.STRUCTURE_SYNC_PENDING:
					Console.WriteLine("Structure sync is pending " + cubeInBracket);
					break;
				case (int)ReturnCode.DATA_SYNC_PENDING:
					Console.WriteLine("Data sync is pending " + cubeInBracket);
					break;
				case (int)ReturnCode.STRUCTURE_AND_DATA_SYNC_PENDING:
					Console.WriteLine("Both structure and data syncs are pending " + cubeInBracket);
					break;
				// CANNOT_DETERMINE has no case of its own and is reported by this branch.
				default:
					Console.WriteLine("Cannot determine if a sync is pending " + cubeInBracket);
					break;
			}

			return returnCode;
		}

		#endregion
	}
}
