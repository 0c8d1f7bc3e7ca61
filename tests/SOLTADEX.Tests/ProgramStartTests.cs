using System;
using System.Diagnostics;
using Xunit;

namespace SOLTADEX.Tests
{
	// The servers run from their Main, as their README commands start them: each builds the engine, which
	// stops at its build-date check (a hidden token parsed as a date), and the program prints what it prints there.
	public class ProgramStartTests
	{
		private static string Run(string assembly)
		{
			ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", assembly) { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false };
			using (Process process = Process.Start(start))
			{
				process.StandardInput.Close();
				string output = process.StandardOutput.ReadToEnd();
				Assert.True(process.WaitForExit(60000));
				return output;
			}
		}

		private static readonly string CheckMessage = Assert.Throws<FormatException>(() => DateTime.Parse(Localization.ResourceCipher.ReadEmbeddedString(23620))).Message;

		[Fact]
		public void TheConferenceServerStopsAtTheEngineCheckAndSaysWhy()
		{
			Assert.Equal(CheckMessage + Environment.NewLine, Run("GALREDEX.ServerLinux.dll"));
		}

		[Fact]
		public void TheDemoServerStopsAtTheEngineCheckAndSaysWhy()
		{
			Assert.Equal("程序出现异常：" + CheckMessage + Environment.NewLine, Run("ESFramework.NetCore.EntranceDemo.Server.dll"));
		}
	}
}
