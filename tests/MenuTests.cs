/*
 * End-to-end tests that drive the built converter through its keyboard menu and check the console
 * output, exit code and CSV files. Each test writes .t input files into a temporary folder and
 * types a fixed key sequence through `Terminal`. It then reads back `_maintable.csv`,
 * `_tagtable.csv` and `_libtable.csv` from that same folder. xUnit makes a new instance per test,
 * so each test gets its own `Terminal` and working folder, which `Dispose` removes.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace T2CSV.Tests
{
    public class MenuTests : IDisposable
    {
        /// <summary>
        /// Typed paths are ended with a carriage return, the byte the Enter key sends through a
        /// terminal; single-key answers need no terminator.
        /// </summary>
        const string Enter = "\r";
        /// <summary>
        /// The program reports folders with a trailing platform separator, so expected paths are
        /// built with it.
        /// </summary>
        static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        readonly Terminal terminal = new Terminal();

        /// <summary>
        /// Deletes recursively, so any CSV files and the reset `C:\T2CSV` folder made during the
        /// run go too.
        /// </summary>
        public void Dispose() => Directory.Delete(terminal.WorkDir, true);

        /// <summary>Makes a folder of .t files under the run's working folder and returns its path, typed without a separator.</summary>
        string Folder(params (string Name, string Text)[] files)
        {
            var folder = Path.Combine(terminal.WorkDir, "tfiles");
            Directory.CreateDirectory(folder);
            foreach (var (name, text) in files)
                File.WriteAllText(Path.Combine(folder, name), text.Replace("\n", "\r\n"));
            return folder;
        }

        /// <summary>
        /// A file ending in CRLF splits into its rows plus one trailing empty string; `AssertTable`
        /// depends on that.
        /// </summary>
        static string[] Rows(string folder, string table) => File.ReadAllText(Path.Combine(folder, table)).Split("\r\n");

        static void AssertTable(string[] rows, string header, params string[] expected)
        {
            Assert.Equal(header, rows[0]);
            Assert.Equal("", rows[^1]);
            // Sorting both sides makes the check ignore row order; `[1..^1]` drops the header and
            // the trailing empty string.
            Assert.Equal(expected.OrderBy(r => r), rows[1..^1].OrderBy(r => r));
        }

        [Fact]
        public void ConvertPlainTagFiles()
        {
            // Commented-out names must not leak into the table (`hidden`, `first`). A comma inside
            // a value must come out quoted. Two tags on one line must give two tag rows.
            var folder = Folder(
                ("a.t", "<t_created>2024-01-01</t_created>\n<t_modified>2024-01-02</t_modified>\n<!-- <t_name>hidden</t_name> -->\n<t_uuid>u-1</t_uuid>\n<t_name>Alpha, Beta</t_name>\n<t_id_assigned>id1</t_id_assigned>\n<t_data>d1</t_data>\n<t_tag>red</t_tag><t_tag>blue</t_tag>\n<t_tags_uuid>lib-1</t_tags_uuid>\n"),
                ("b.t", "<!-- <t_name>first</t_name> --><t_created>2024-02-01</t_created>\n<t_modified>2024-02-02</t_modified>\n<t_uuid>u-2</t_uuid>\n<t_name>Gamma</t_name>\n<t_id_assigned>id2</t_id_assigned>\n<t_data>d2</t_data>\n"));

            // Every entry is sent as one write, 100 ms apart; the lone spaces are single
            // keypresses between screens.
            terminal.Run("2", folder + Enter, " ", "1", "y", " ", "5");

            Assert.Contains("Done! csv files have been saved to " + folder + Sep, terminal.Output);
            AssertTable(Rows(folder, "_maintable.csv"), "t_created,t_modified,t_uuid,t_name,t_id_assigned,t_data",
                "2024-01-01,2024-01-02,u-1,\"Alpha, Beta\",id1,d1",
                "2024-02-01,2024-02-02,u-2,Gamma,id2,d2");
            AssertTable(Rows(folder, "_tagtable.csv"), "t_uuid, t_tag", "u-1,red", "u-1,blue");
            AssertTable(Rows(folder, "_libtable.csv"), "t_uuid, t_tags_uuid", "u-1,lib-1");
        }

        [Fact]
        public void ConvertSchemaLayoutFile()
        {
            // The same fields in `xs:element_name=` form; the two `t_tags_uuid` elements must give
            // two library rows.
            var folder = Folder(("s.t", "<xs:schema>\n"
                + "<xs:element_name=\"t_created\" type=\"xs:dateTime\">2024-03-01</xs:element>\n"
                + "<xs:element_name=\"t_modified\" type=\"xs:dateTime\">2024-03-02</xs:element>\n"
                + "<xs:element_name=\"t_uuid\" type=\"xs:string\">s-2</xs:element>\n"
                + "<xs:element_name=\"t_name\" type=\"xs:string\">Schema one</xs:element>\n"
                + "<xs:element_name=\"t_id_assigned\" type=\"xs:string\">id3</xs:element>\n"
                + "<xs:element_name=\"t_data\" type=\"xs:string\">d3</xs:element>\n"
                + "<xs:element_name=\"t_tag\" type=\"xs:string\">green</xs:element>\n"
                + "<xs:element_name=\"t_tags_uuid\" type=\"xs:string\">lib-7</xs:element>\n"
                + "<xs:element_name=\"t_tags_uuid\" type=\"xs:string\">lib-8</xs:element>\n</xs:schema>\n"));

            terminal.Run("2", folder + Enter, " ", "1", "y", " ", "5");

            AssertTable(Rows(folder, "_maintable.csv"), "t_created,t_modified,t_uuid,t_name,t_id_assigned,t_data",
                "2024-03-01,2024-03-02,s-2,Schema one,id3,d3");
            AssertTable(Rows(folder, "_tagtable.csv"), "t_uuid, t_tag", "s-2,green");
            AssertTable(Rows(folder, "_libtable.csv"), "t_uuid, t_tags_uuid", "s-2,lib-7", "s-2,lib-8");
        }

        [Fact]
        public void ConvertAnsweredNoWritesNothing()
        {
            var folder = Folder(("a.t", "<t_uuid>u-1</t_uuid>\n"));

            terminal.Run("2", folder + Enter, " ", "1", "q", "n", "5");

            // Splitting into 3 pieces means `Filename: a.t` was printed exactly twice, once before
            // the `q` answer and once after it.
            Assert.Equal(3, terminal.Output.Split("Filename: a.t").Length);
            // Only the text after the last confirmation prompt is searched, proving that `n` leads
            // back to the main menu.
            Assert.Contains("--MAIN MENU--", terminal.Output[terminal.Output.LastIndexOf("Are you cool")..]);
            Assert.Equal(new[] { "a.t" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            Assert.Equal(255, terminal.ExitCode);
        }

        [Fact]
        public void ConvertWithNoFilesResetsTheFolder()
        {
            var folder = Folder();

            terminal.Run("2", folder + Enter, " ", "1", " ", "2", "x" + Enter, "5");

            Assert.Contains("Whoops, there doesn't seem to be any files here!", terminal.Output);
            Assert.EndsWith("Current path - C:\\T2CSV" + Sep, terminal.Output.Split("\r\n").Last(l => l.Contains("Current path - ")));
            Assert.True(Directory.Exists(Path.Combine(terminal.WorkDir, "C:\\T2CSV")));
        }

        [Fact]
        public void SetFilepathAddsTheSeparatorAndXOrEmptyCancels()
        {
            var folder = Folder(("a.t", "<t_uuid>u-1</t_uuid>\n"));

            terminal.Run("2", folder + Enter, " ", "2", "x" + Enter, "2", Enter, "2", "x" + Enter, "1", "n", "5");

            Assert.Contains("New path - " + folder + Sep, terminal.Output);
            // The path is set once and then cancelled three times (`x`, empty Enter, `x`), so the
            // unchanged current-path line appears 3 times.
            Assert.Equal(3, terminal.Output.Split("Current path - " + folder + Sep + "\r\n").Length - 1);
            Assert.Contains("Filename: a.t", terminal.Output);
            Assert.Equal(255, terminal.ExitCode);
        }

        [Fact]
        public void ConvertIgnoresMissingElements()
        {
            var folder = Folder(
                ("a.t", "<t_modified>2024-01-02</t_modified>\n<t_uuid>u-1</t_uuid>\n<t_name>One</t_name>\n<t_id_assigned>id1</t_id_assigned>\n<t_data>d1</t_data>\n"),
                ("b.t", "<t_created>2024-02-01</t_created>\n<t_uuid>u-2</t_uuid>\n<t_name>Two</t_name>\n<t_id_assigned>id2</t_id_assigned>\n<t_data>d2</t_data>\n"),
                ("c.t", "<xs:schema>\n<xs:element_name=\"t_uuid\" type=\"xs:string\">s-3</xs:element>\n</xs:schema>\n<!-- unclosed"));

            terminal.Run("2", folder + Enter, " ", "1", "y", " ", "5");

            Assert.Contains("Element ignored", terminal.Output);
            Assert.Contains("Done!", terminal.Output);
            AssertTable(Rows(folder, "_maintable.csv"), "t_created,t_modified,t_uuid,t_name,t_id_assigned,t_data",
                ",2024-01-02,u-1,One,id1,d1",
                "2024-02-01,,u-2,Two,id2,d2",
                ",,s-3,,,");
        }

        [Fact]
        public void HowToAboutAndExit()
        {
            terminal.Run("3", " ", "4", " ", "5");

            Assert.Contains("Hi, this tool converts t files", terminal.Output);
            Assert.Contains("licensed under a Creative Commons Attribution 4.0 International License", terminal.Output);
            Assert.Equal(255, terminal.ExitCode);
        }
    }
}
