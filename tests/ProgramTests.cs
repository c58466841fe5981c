/*
 * These tests run copy2execute.exe end to end and check what it prints and copies. The constructor
 * gives each test a folder holding the executable and a two-line settings file. Each test then
 * lays out build outputs under zbin and empty sys folders, calls Run with six arguments, and
 * checks standard output or the copied file's content.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace copy2execute.Tests
{
    // Each test runs the real copy2execute.exe under Mono from a fresh folder that is both the
    // build root (holding zbin) and the runtime base (holding the sys folders).
    public class ProgramTests
    {
        readonly string dir = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// The arguments are project name, toolset, configuration, platform, extension and settings
        /// file name; together they match the "[Release]-[Win32]-[v90]" build folder and sys18.
        /// </summary>
        readonly string[] job = { "OpenAL32", "v90", "Release", "Win32", ".dll", "exepath.txt" };

        string Settings => Path.Combine(dir, "exepath.txt");

        /// <summary>
        /// The first line ends in a backslash and the second does not; a file with only the first
        /// line is reported as an error.
        /// </summary>
        string BothLines => dir + "\\\n" + dir + "\n";

        public ProgramTests()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "copy2execute.exe"), Path.Combine(dir, "copy2execute.exe"));
            // xUnit creates a new instance for each test, so every test starts with its own folder
            // and a valid settings file.
            File.WriteAllText(Settings, BothLines);
        }

        string Build(string folder, string file, string content)
        {
            // The full path is returned so a test can later delete the file or change its
            // timestamp.
            string path = Path.Combine(dir, "zbin", folder, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        string Sys(string name)
        {
            return Directory.CreateDirectory(Path.Combine(dir, name)).FullName;
        }

        string Run(params string[] args)
        {
            var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            start.ArgumentList.Add(Path.Combine(dir, "copy2execute.exe"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            // This makes Mono accept the tool's backslash separators and mismatched case such as
            // "V141" on a case-sensitive file system.
            start.Environment["MONO_IOMAP"] = "all";
            // The tool's Chinese messages must decode as UTF-8 to match the expected strings.
            start.Environment["LANG"] = "C.UTF-8";
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before waiting, because waiting first could block once
                // the pipe buffer fills.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void CopiesTheBuildIntoItsSysFolder()
        {
            Build("[Release]-[Win32]-[v90]", "OpenAL32.dll", "built");
            string sys = Sys("sys18");

            Assert.Contains("成功", Run(job));
            Assert.Equal("built", File.ReadAllText(Path.Combine(sys, "OpenAL32.dll")));
        }

        [Fact]
        public void ToolsetAndPlatformPickTheSysFolder()
        {
            // "V141" with x64 should go to sys2021x64, and v143 with Win32 to sys23; the second
            // folder name also shows that trailing empty brackets are accepted.
            Build("[Debug]-[x64]-[V141]", "a.exe", "v141");
            Build("[Debug]-[Win32]-[v143]-[]-[]", "b.exe", "v143");
            string sys2021x64 = Sys("sys2021x64");
            string sys23 = Sys("sys23");

            Run("a", "V141", "Debug", "x64", ".exe", "exepath.txt");
            Run("b", "v143", "Debug", "Win32", ".exe", "exepath.txt");

            Assert.Equal("v141", File.ReadAllText(Path.Combine(sys2021x64, "a.exe")));
            Assert.Equal("v143", File.ReadAllText(Path.Combine(sys23, "b.exe")));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheNewerOfBothLayoutsIsCopied(bool firstIsOlder)
        {
            string first = Build("[Release]-[Win32]-[v90]", "OpenAL32.dll", "first");
            string second = Build("[Release]-[Win32]-[v90]-[]-[]", "OpenAL32.dll", "second");
            // Only one file is backdated and the other keeps its fresh write time, so the
            // untouched file is the one expected in sys18.
            File.SetLastWriteTime(firstIsOlder ? first : second, new DateTime(2020, 1, 1));
            string sys = Sys("sys18");

            Run(job);

            Assert.Equal(firstIsOlder ? "second" : "first", File.ReadAllText(Path.Combine(sys, "OpenAL32.dll")));
        }

        [Fact]
        public void MistakesAreReportedAndNothingIsCopied()
        {
            string build = Build("[Release]-[Win32]-[v90]", "OpenAL32.dll", "built");
            string sys = Sys("sys18");

            // With only five arguments, the tool reports the usage text.
            Assert.Contains("参数不足。请重新配置（例如：$(ProjectName)", Run("OpenAL32", "v90", "Release", "Win32", ".dll"));
            File.Delete(Settings);
            Assert.Contains("exepath.txt文件未找到", Run(job));
            File.WriteAllText(Settings, "");
            Assert.Contains("exepath.txt文件错误", Run(job));
            File.WriteAllText(Settings, dir + "\\\n");
            Assert.Contains("exepath.txt文件错误", Run(job));
            File.WriteAllText(Settings, BothLines);
            // The settings file is valid again here, but no sys18x64 folder exists for x64.
            Assert.Contains("sys18x64\\不存在", Run("OpenAL32", "v90", "Release", "x64", ".dll", "exepath.txt"));
            File.Delete(build);
            Assert.Contains("没有找到任何文件", Run(job));

            // None of the failed runs may leave a file in sys18.
            Assert.Empty(Directory.GetFileSystemEntries(sys));
        }
    }
}
