/*
 * Loads each built executable and checks that its .g.resources manifest resource lists
 * mainwindow.baml.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace Tests
{
    public class WindowResourceTests
    {
        /// <summary>
        /// StartupUri "MainWindow.xaml" resolves against the assembly root, to mainwindow.baml.
        /// </summary>
        [Theory]
        [InlineData("AfterCloselidTemp")]
        [InlineData("ChangePowerOption")]
        [InlineData("MetroAppPartialSpecialization")]
        public void The_exe_holds_the_main_window_where_StartupUri_looks(string program)
        {
            Assembly exe = Assembly.LoadFile(Path.Combine(Programs.Folder, program + ".exe"));
            // If the executable has no resource by that name, the stream is null and the
            // ResourceReader constructor throws, which fails the test.
            using (var reader = new ResourceReader(exe.GetManifestResourceStream(program + ".g.resources")))
            {
                Assert.Contains("mainwindow.baml", reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key));
            }
        }
    }
}
