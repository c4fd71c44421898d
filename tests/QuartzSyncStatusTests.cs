using Npgsql;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace QuavoVel.Tests
{
	/// <summary>
	/// Runs the built tool as a user does, against the sample database epdb, after setting the rows each case needs.
	/// </summary>
	public class QuartzSyncStatusTests
	{
		#region Private Methods

		/// <summary>
		/// Sets the rows of cube sales, current time 202401 in foundation, beside flagged rows of another cube that must not count.
		/// </summary>
		static void SetRows(string factsUpdated, string membsAdded, string quartzTime)
		{
			Execute("foundation", "Foundation1",
				"DELETE FROM PF_SYS_CUBEMEASSTATUS; DELETE FROM PF_SYS_CUBESTATUS; DELETE FROM PF_MD_DIMLEVEL;" +
				"INSERT INTO PF_SYS_CUBEMEASSTATUS VALUES ('sales', @p1), ('other', 'Y');" +
				"INSERT INTO PF_SYS_CUBESTATUS VALUES ('sales', 'N', 'N', @p2), ('other', 'Y', 'Y', 'Y');" +
				"INSERT INTO PF_MD_DIMLEVEL VALUES ('202401')", factsUpdated, membsAdded);
			Execute("quartz", "Quartz1", "DELETE FROM AT_AU_TMCUR; INSERT INTO AT_AU_TMCUR VALUES (@p1)", quartzTime);
		}

		static void Execute(string login, string password, string sql, params string[] values)
		{
			using NpgsqlConnection conn = new NpgsqlConnection($"Host=localhost;Database=epdb;Username={login};Password={password}");
			conn.Open();
			using NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
			for (int i = 0; i < values.Length; i++)
				cmd.Parameters.AddWithValue($"p{i + 1}", values[i]);
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Runs the tool and checks its printed line and exit code, of which a Linux shell sees the low byte.
		/// </summary>
		static void Check(string line, int returnCode, params string[] args)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "QuartzSyncStatus.dll"));
			foreach (string each in args)
				start.ArgumentList.Add(each);
			using Process process = Process.Start(start);
			string output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			Assert.Contains(line, output);
			Assert.Equal(returnCode & 0xFF, process.ExitCode);
		}

		#endregion

		#region Tests

		[Fact]
		public void WrongArgumentCountPrintsUsage() =>
			Check("Usage: [foundation user] [quartz user] [data source] [cube name]", -9002, "foundation", "quartz", "localhost/epdb");

		/// <summary>
		/// One case per outcome for cube sales: in sync, as the T-prefixed Quartz time matches the foundation
		/// one; facts flag; a structure flag, which implies data; a Quartz time missing from the foundation's.
		/// </summary>
		[Theory]
		[InlineData("N", "N", "T202401", "Quartz Cube structure and data is in sync [sales]", 9000)]
		[InlineData("Y", "N", "T202401", "Data sync is pending [sales]", 9003)]
		[InlineData("N", "Y", "T202401", "Both structure and data syncs are pending [sales]", 9001)]
		[InlineData("N", "N", "T202402", "Structure sync is pending [sales]", 9002)]
		public void SalesStatus(string factsUpdated, string membsAdded, string quartzTime, string line, int returnCode)
		{
			SetRows(factsUpdated, membsAdded, quartzTime);
			Check(line, returnCode, "foundation", "quartz", "localhost/epdb", "sales");
		}

		[Fact]
		public void CubeWithoutPasswordCannotBeDetermined() =>
			Check("Cannot determine if a sync is pending [budget]", -9001, "foundation", "quartz", "localhost/epdb", "budget");

		#endregion
	}
}
