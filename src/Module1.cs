/*
 * Converts a folder of .t files into three CSV tables through a looping console menu. The menu
 * picks a folder and lists its *.t files for confirmation. It then rewrites _maintable.csv,
 * _tagtable.csv and _libtable.csv with fresh header lines. Each file is read whole, CRLFs become
 * "; ", comments are cut out, and the text is parsed by substring searches: xs:element wrappers
 * when it starts with "<xs:schema", bare tags otherwise. Six column values form one main-table row
 * per file, and every tag or tags-uuid value becomes its own row keyed by that file's uuid, with
 * search positions and the uuid held in locals shared by all steps.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.VisualBasic;

namespace T2CSV
{
    /// <summary>
    /// Holds the single entry point; all state lives in Main's locals.
    /// </summary>
    static class Module1
    {
        /// <summary>
        /// Runs the menu until option 5 ends the process; no path returns from Main normally.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // Declared outside both loops, so its value carries over between elements and files.
            // When an opening tag is missing, the caught exception leaves the previous value in
            // place.
            // That element's value is taken as empty all the same.
            int hold = default;
            // Each pass resets filepath to the default folder. The inner menu loop is left only
            // when conversion finds no files, which is how the "reset the directory" message takes
            // effect.
            while (true)
            {
                Console.Title = "T2CSV Converter - by Sam Carter";
                // Create source directory if it doesn't exist
                // The trailing separator matters, because file paths below are built by plain
                // concatenation: filepath + name.
                string filepath = "C:\\T2CSV" + Path.DirectorySeparatorChar;
                // If the default folder can't be checked or created, a fallback path is used
                // instead of ending the program.
                try
                {
                    if (!Directory.Exists(filepath))
                    {
                        Directory.CreateDirectory(filepath);
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("Well well, looks there is a permissions issue preventing directory creation");
                    Console.WriteLine("You will need to set a directory using Option 2 in the main menue, press any key...");
                    Console.ReadKey();
                    // A relative path; the menu loop below checks it and, if it is missing,
                    // creates it under the working directory.
                    filepath = "unspecified" + Path.DirectorySeparatorChar;
                }

                // Bare-tag form of the six columns; their order sets the column order of the
                // main-table row and matches the header written at conversion.
                var MBtagsAndColNames = new string[] { "<t_created>", "<t_modified>", "<t_uuid>", "<t_name>", "<t_id_assigned>", "<t_data>" };
                // Schema-form opening strings for the same six columns, in the same order; the
                // value is the text between one of these and the next "</xs:element>".
                var MBcolElementsOld = new string[] { "<xs:element_name=\"t_created\" type=\"xs:dateTime\">", "<xs:element_name=\"t_modified\" type=\"xs:dateTime\">", "<xs:element_name=\"t_uuid\" type=\"xs:string\">", "<xs:element_name=\"t_name\" type=\"xs:string\">", "<xs:element_name=\"t_id_assigned\" type=\"xs:string\">", "<xs:element_name=\"t_data\" type=\"xs:string\">" };
                // Repeating bare tag; each occurrence becomes one tag-table row.
                var MBtag = "<t_tag>";
                // Identical to the third entry of the schema column list, so that entry's value is
                // also kept as the file's uuid.
                var MBtaguuid = "<xs:element_name=\"t_uuid\" type=\"xs:string\">";
                // Schema-form tag wrapper, repeated once per tag.
                var MBtagtag = "<xs:element_name=\"t_tag\" type=\"xs:string\">";

                // Bare-tag form of the tags-uuid values that fill the library table.
                var VBuuid = "<t_tags_uuid>";
                var VB_LIBELEMENT_tags_uuid = "<xs:element_name=\"t_tags_uuid\" type=\"xs:string\">";

                // Comment markers; the text between them, markers included, is dropped before
                // parsing.
                const string commentHeader = "<!--";
                const string commentFooter = "-->";
                // Accumulates one comma-joined main-table row; reset for each file.
                string bit = "";
                string newtempData = "";
                int startIndex;
                int tagLength;
                int firstchar;
                int distFromStart;
                // uuid of the file being parsed, written as the first field of every tag and
                // library row.
                string theuuid = "";
                string tempmbTags;
                string tempvbTags;

                // Menu loop; option 2 changes filepath here without leaving it, so the new path
                // persists until a conversion finds no files.
                while (true)
                {
                    if (!Directory.Exists(filepath))
                    {
                        Directory.CreateDirectory(filepath);
                    }
                    // Rebuilt on every pass so a path changed with option 2 is the one that gets
                    // listed.
                    var folder = new DirectoryInfo(filepath);

                    Console.Clear();
                    Console.WriteLine("T2CSV");
                    Console.WriteLine("--MAIN MENU--");
                    Console.WriteLine("1. Convert files");
                    Console.WriteLine("2. Set filepath");
                    Console.WriteLine("3. How to");
                    Console.WriteLine("4. About");
                    Console.WriteLine("5. Exit");

                    // ConsoleKey names are compared, not typed characters: the top-row 1 key
                    // yields "D1", while keypad keys yield names such as "NumPad1" that match no
                    // option, so the menu just redraws.
                    var key = Console.ReadKey();
                    string x = key.Key.ToString();

                    if (string.Compare(x, "D1") == 0)
                    {
                        // Get list of t files
                        bool startOver = false;
                        bool filesConfirmed = false;
                        FileInfo[] t_files;
                        // Confirmation loop; any key other than Y or N clears the screen and lists
                        // the files again.
                        while (true)
                        {
                            Console.Clear();
                            // Lists only the folder's top level.
                            t_files = folder.GetFiles("*.t");
                            if (t_files.Count() < 1)
                            {
                                Console.WriteLine("Whoops, there doesn't seem to be any files here!");
                                Console.WriteLine();
                                Console.WriteLine("Lets reset the directory and start over, press any key...");
                                Console.ReadKey();
                                startOver = true;
                                break;
                            }
                            foreach (var filename in t_files)
                            {
                                Console.WriteLine("Filename: {0}", filename.Name);
                            }
                            Console.WriteLine();
                            Console.WriteLine("Are you cool with these files? (Y/N)");

                            key = Console.ReadKey();
                            x = key.Key.ToString();

                            // Key names ignore Shift, so a lowercase y also gives "Y".
                            if (string.Compare(x, "Y") == 0)
                            {
                                filesConfirmed = true;
                                break;
                            }
                            else if (string.Compare(x, "N") == 0)
                            {
                                break;
                            }
                        }
                        // Leaves the menu loop, so the outer loop restores the default folder.
                        if (startOver)
                            break;
                        // N returns to the main menu without touching any CSV file.
                        if (!filesConfirmed)
                            continue;

                        Console.WriteLine();
                        Console.WriteLine("converting...");
                        // WriteAllText replaces any existing file, so each run rebuilds all three
                        // tables from scratch rather than adding to earlier output.
                        File.WriteAllText(filepath + "_maintable.csv", "t_created,t_modified,t_uuid,t_name,t_id_assigned,t_data");
                        File.AppendAllText(filepath + "_maintable.csv", "\r\n");

                        // This header and the library one have a space after the comma, unlike the
                        // data rows.
                        File.WriteAllText(filepath + "_tagtable.csv", "t_uuid, t_tag");
                        File.AppendAllText(filepath + "_tagtable.csv", "\r\n");

                        File.WriteAllText(filepath + "_libtable.csv", "t_uuid, t_tags_uuid");
                        File.AppendAllText(filepath + "_libtable.csv", "\r\n");

                        // Iterate through files
                        foreach (var filename in t_files)
                        {
                            // This is one main-table row per file.
                            bit = "";
                            string t_file = filename.Name;
                            // The file is read from the same folder it was listed from, by name.
                            string sourceData = File.ReadAllText(filepath + t_file);
                            // Trim newline endings and replace with semi-colon
                            sourceData = Strings.Replace(sourceData, "\r\n", "; ", 1, -1, CompareMethod.Binary);
                            // Looking for comments
                            int startOfComment = 0;
                            string firstSegment = "";
                            newtempData = "";
                            int endOfComment = 0;
                            bool unclosedComment = false;

                            // Copies the text between comments into newtempData. For
                            // "ab<!--c-->de" the header is at 2 and the footer at 7, so "ab" is
                            // copied and endOfComment becomes 10.
                            while (!(sourceData.IndexOf(commentHeader, endOfComment) == -1))
                            {
                                startOfComment = sourceData.IndexOf(commentHeader, endOfComment);
                                // The footer search starts at the header itself, so "<!-->" counts
                                // as a complete comment.
                                if (sourceData.IndexOf(commentFooter, startOfComment) == -1)
                                {
                                    // With an unclosed comment the copied pieces are discarded,
                                    // and the whole text, earlier comments included, is parsed as
                                    // read.
                                    unclosedComment = true;
                                    break;
                                }
                                var searchDistance = sourceData.IndexOf(commentFooter, startOfComment);
                                firstSegment = sourceData.Substring(endOfComment, startOfComment - endOfComment);
                                newtempData = newtempData + firstSegment;
                                // Moves past the footer's three characters so the next search
                                // starts after this comment.
                                endOfComment = searchDistance + Strings.Len(commentFooter);
                            }
                            // Only text after the last comment is missing at this point. If
                            // no comment was found, sourceData is left unchanged.
                            if (!unclosedComment && (endOfComment > 0))
                            {
                                // Appends the tail after the last comment; in the "ab<!--c-->de"
                                // example this is Substring(10, 2) = "de", giving "abde".
                                newtempData = newtempData + sourceData.Substring(endOfComment, Strings.Len(sourceData) - endOfComment);
                                sourceData = newtempData;
                            };
                            // Only text beginning exactly with "<xs:schema" takes the schema
                            // branch; anything before it, even a space, sends the file to the
                            // bare-tag branch.
                            if (sourceData.IndexOf("<xs:schema") == 0)
                            {
                                // Only the first occurrence of each column element is read, since
                                // IndexOf searches from the start.
                                foreach (var x1 in MBcolElementsOld)
                                {
                                    startIndex = sourceData.IndexOf(x1);
                                    tagLength = Strings.Len(x1);
                                    try
                                    {
                                        // A missing element makes startIndex -1, and IndexOf then
                                        // throws ArgumentOutOfRangeException. The message is
                                        // printed and processing continues with the old hold.
                                        // The field is left empty.
                                        hold = sourceData.IndexOf("</xs:element>", startIndex);
                                    }
                                    catch (ArgumentOutOfRangeException ex)
                                    {
                                        Console.WriteLine("Element ignored: {0}", ex.Message);
                                    }
                                    // Example: an opening string at 100 with length 40 and its
                                    // closing tag at 152 gives firstchar 140 and a 12-character
                                    // value.
                                    firstchar = startIndex + tagLength;
                                    distFromStart = hold - firstchar;

                                    var strVal = startIndex == -1 || hold == -1 ? "" : sourceData.Substring(firstchar, distFromStart);

                                    // Runs for every file, and strVal is empty when the element is
                                    // missing, so a previous file's uuid is never reused for this
                                    // file's tag rows.
                                    if (string.Compare(x1, MBtaguuid) == 0)
                                    {
                                        theuuid = strVal;
                                    }
                                    // A value containing a comma is wrapped in quotes so it stays
                                    // one CSV field.
                                    // Its own quotes are doubled.
                                    if (strVal.IndexOf(",") != -1)
                                    {
                                        strVal = "\"" + strVal.Replace("\"", "\"\"") + "\"";
                                    }
                                    // The first column starts a new row and the other five are
                                    // appended after a comma, so a file with no matching elements
                                    // still writes ",,,,,".
                                    if (string.Compare(x1, MBcolElementsOld[0]) == 0)
                                    {
                                        bit = strVal;
                                    }
                                    else
                                    {
                                        bit = bit + "," + strVal;
                                    };
                                }
                                // hold is reset to 0 because it still holds a closing-tag position
                                // from the column loop, and the tag scan must cover the whole
                                // text.
                                tagLength = Strings.Len(MBtagtag);
                                tempmbTags = "";
                                hold = 0;
                                // Each match moves hold to that element's closing tag, so the next
                                // search starts past it. The loop ends once no further opening tag
                                // follows.
                                // It also ends at one whose closing tag is missing.
                                while (!(sourceData.IndexOf(MBtagtag, hold) == -1))
                                {
                                    startIndex = sourceData.IndexOf(MBtagtag, hold);
                                    hold = sourceData.IndexOf("</xs:element>", startIndex);
                                    if (hold == -1)
                                        break;
                                    firstchar = startIndex + tagLength;
                                    distFromStart = hold - firstchar;
                                    var strVal = sourceData.Substring(firstchar, distFromStart);
                                    if (strVal.IndexOf(",") != -1)
                                    {
                                        strVal = "\"" + strVal.Replace("\"", "\"\"") + "\"";
                                    }
                                    // Each tag becomes a row such as "id1,red", followed by CRLF.
                                    tempmbTags = tempmbTags + theuuid + "," + strVal + "\r\n";

                                }

                                // Every t_tags_uuid element in the file yields a library row.
                                tagLength = Strings.Len(VB_LIBELEMENT_tags_uuid);
                                tempvbTags = "";
                                hold = 0;
                                while (!(sourceData.IndexOf(VB_LIBELEMENT_tags_uuid, hold) == -1))
                                {
                                    startIndex = sourceData.IndexOf(VB_LIBELEMENT_tags_uuid, hold);
                                    hold = sourceData.IndexOf("</xs:element>", startIndex);
                                    if (hold == -1)
                                        break;
                                    firstchar = startIndex + tagLength;
                                    distFromStart = hold - firstchar;
                                    var strVal = sourceData.Substring(firstchar, distFromStart);
                                    if (strVal.IndexOf(",") != -1)
                                    {
                                        strVal = "\"" + strVal.Replace("\"", "\"\"") + "\"";
                                    }
                                    tempvbTags = tempvbTags + theuuid + "," + strVal + "\r\n";
                                }
                                // Tag and library rows for the file are written together after
                                // both scans; a file with no tags adds nothing to those tables.
                                File.AppendAllText(filepath + "_tagtable.csv", tempmbTags);
                                File.AppendAllText(filepath + "_libtable.csv", tempvbTags);
                            }
                            else
                            {
                                // Bare-tag branch: the same column walk as the schema branch, but
                                // each value ends at the matching closing tag rather than a shared
                                // one.
                                foreach (var phrase in MBtagsAndColNames)
                                {
                                    startIndex = sourceData.IndexOf(phrase);
                                    tagLength = Strings.Len(phrase);
                                    var balancedTag = "";
                                    var justATag = "";
                                    // For "<t_name>" this gives "t_name>", so the closing tag
                                    // becomes "</t_name>".
                                    justATag = phrase.Substring(1);
                                    balancedTag = "</" + justATag;
                                    try
                                    {
                                        // Same catch rule as the schema branch: a missing opening
                                        // tag gives -1 here.
                                        // The field is left empty.
                                        hold = sourceData.IndexOf(balancedTag, startIndex);
                                    }
                                    catch (ArgumentOutOfRangeException ex)
                                    {
                                        Console.WriteLine("Element ignored: {0}", ex.Message);
                                    }

                                    firstchar = startIndex + tagLength;
                                    distFromStart = hold - firstchar;

                                    // For "<t_name>x</t_name>" starting at 0, firstchar is 8 and
                                    // hold is 9, so the value is the single character "x".
                                    var strVal = startIndex == -1 || hold == -1 ? "" : sourceData.Substring(firstchar, distFromStart);

                                    // Like the schema branch, this sets the uuid for every file,
                                    // empty when the tag is missing.
                                    if (string.Compare(phrase, "<t_uuid>") == 0)
                                    {
                                        theuuid = strVal;
                                    }
                                    if (strVal.IndexOf(",") != -1)
                                    {
                                        strVal = "\"" + strVal.Replace("\"", "\"\"") + "\"";
                                    }
                                    if (string.Compare(phrase, MBtagsAndColNames[0]) == 0)
                                    {
                                        bit = strVal;
                                    }
                                    else
                                    {
                                        bit = bit + "," + strVal;
                                    }
                                }
                                tagLength = Strings.Len(MBtag);
                                tempmbTags = "";
                                hold = 0;
                                // "<t_tag>" includes its closing bracket, so it does not match
                                // inside "<t_tags_uuid>".
                                while (!(sourceData.IndexOf(MBtag, hold) == -1))
                                {
                                    startIndex = sourceData.IndexOf(MBtag, hold);
                                    hold = sourceData.IndexOf("</t_tag>", startIndex);
                                    if (hold == -1)
                                        break;
                                    firstchar = startIndex + tagLength;
                                    distFromStart = hold - firstchar;
                                    var strVal = sourceData.Substring(firstchar, distFromStart);
                                    if (strVal.IndexOf(",") != -1)
                                    {
                                        strVal = "\"" + strVal.Replace("\"", "\"\"") + "\"";
                                    }
                                    // Rows use the uuid found in the column pass above, which must
                                    // therefore run first.
                                    tempmbTags = tempmbTags + theuuid + "," + strVal + "\r\n";

                                }

                                tagLength = Strings.Len(VBuuid);
                                tempvbTags = "";
                                hold = 0;
                                // Each "<t_tags_uuid>" value becomes one library row keyed by the
                                // file's uuid.
                                while (!(sourceData.IndexOf(VBuuid, hold) == -1))
                                {
                                    startIndex = sourceData.IndexOf(VBuuid, hold);
                                    hold = sourceData.IndexOf("</t_tags_uuid>", startIndex);
                                    if (hold == -1)
                                        break;
                                    firstchar = startIndex + tagLength;
                                    distFromStart = hold - firstchar;
                                    var strVal = sourceData.Substring(firstchar, distFromStart);
                                    if (strVal.IndexOf(",") != -1)
                                    {
                                        strVal = "\"" + strVal.Replace("\"", "\"\"") + "\"";
                                    }
                                    tempvbTags = tempvbTags + theuuid + "," + strVal + "\r\n";
                                }
                                File.AppendAllText(filepath + "_tagtable.csv", tempmbTags);
                                File.AppendAllText(filepath + "_libtable.csv", tempvbTags);
                            }
                            // The main-table row is appended once per file, after that file's tag
                            // and library rows, whichever branch produced it.
                            File.AppendAllText(filepath + "_maintable.csv", bit);
                            File.AppendAllText(filepath + "_maintable.csv", "\r\n");
                        }
                        Console.WriteLine();
                        // All three tables sit in the chosen folder next to the source files.
                        Console.WriteLine("Done! csv files have been saved to " + filepath);
                        Console.WriteLine("Press any key...");
                        Console.ReadKey();
                    }
                    else if (string.Compare(x, "D2") == 0)
                    {
                        Console.Clear();
                        Console.WriteLine("Current path - " + filepath);
                        Console.WriteLine("Type in new directory path (enter x to cancel)");
                        Console.WriteLine();
                        var et = Console.ReadLine();
                        // A lowercase "x" or an empty entry cancels; the existing path is kept.
                        if (string.Compare(et, "x") == 0 || string.IsNullOrEmpty(et))
                            continue;
                        // Not checked here; the next menu pass creates the folder if it is
                        // missing.
                        filepath = et;
                        // A separator is added so "filepath + file name" forms a valid path.
                        if (!filepath.EndsWith("\\") && !filepath.EndsWith("/"))
                        {
                            // Example: "D:\data" becomes "D:\data\" on Windows.
                            filepath = filepath + Path.DirectorySeparatorChar;
                        }
                        Console.WriteLine("New path - " + filepath);
                        Console.WriteLine();
                        Console.WriteLine("Press any key...");
                        Console.ReadKey();
                    }
                    else if (string.Compare(x, "D3") == 0)
                    {
                        // Help text only; no state changes.
                        Console.Clear();
                        Console.WriteLine("Hi, this tool converts t files (i.e. files conforming to the tschema.xsd) into csv format. It works like this, you put your t files in a folder (e.g. C:\\T2CSV\\) and the app finds the files and converts them into three csv tables (i.e. _maintable.csv, _tagtable.csv, _libtable.csv). Some things to note:");
                        Console.WriteLine();
                        Console.WriteLine(" - The leading underscore in the filename is just to promote the csv files to the top of the list in the directory (since there could be thousands of t-files in there too).");
                        Console.WriteLine();
                        Console.WriteLine(" - You can change the conversion directory if you are not happy with the default, that's cool, no hard feelings, I'm sure you have your reasons. ");
                        Console.WriteLine();
                        Console.WriteLine(" - Once you have your csv files you can open and join them in visualization software and see all the powerful features of the tschema in action");
                        Console.WriteLine();
                        Console.WriteLine(" - If you raise an exception which I haven't handled or find a bug then please pass the info on to software.samcarter@example.com");
                        Console.WriteLine();
                        Console.WriteLine("Press any key...");
                        Console.ReadKey();
                    }
                    else if (string.Compare(x, "D4") == 0)
                    {
                        // About text only; no state changes.
                        Console.Clear();
                        Console.WriteLine("T2CSV Converter - by Sam Carter is licensed under a Creative Commons Attribution 4.0 International License. Based on a work at schemasite.example/T2CSV/index.html");
                        Console.WriteLine();
                        Console.WriteLine("Performance-wise it is pretty impressive and overloads are unexpected, if you get an overload just modify the code to write to the .csv more regularly. The code can be downloaded from schemasite.example/T2CSV/index.html");
                        Console.WriteLine();
                        Console.WriteLine("The code is just string-play, nothing fancy so anyone with a basic understanding can get it and see that there is no voodoo in data extraction and transformation, it's anyones game.");
                        Console.WriteLine("Check out schemasite.example for more information on the t schema and t files etc.");
                        Console.WriteLine();
                        Console.WriteLine("Contact email : software.samcarter@example.com");
                        Console.WriteLine();
                        Console.WriteLine("DISCLAIMER : no guarantees the software is perfect, use at your own risk. Always validate results to ensure the tool is working for your specific usage case");
                        Console.WriteLine();
                        Console.WriteLine("Press any key...");
                        Console.ReadKey();
                    }
                    else if (string.Compare(x, "D5") == 0)
                    {
                        Environment.Exit(-1); // force exit with -1 error code
                    }
                }
            }
        }
    }
}
