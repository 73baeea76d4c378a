/*
 * Command-line entry point that picks a mode from the first argument and an exact argument count.
 * "ddl" connects through DDLExtract and prints one table's DDL. "plan" deserializes an XML plan
 * file into AsaPlan and prints its version, its query text and its operator trees. Exit code is 0
 * on success, 1 on a failed connect and 2 for usage.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using QBDotNET;
using SQLServerDDLExtract;

namespace Example
{
    /// <summary>
    /// ddl SERVER UID PWD DATABASE SCHEMA TABLE: prints the DDL of one table.
    /// plan FILE: prints the operator trees of a SQL Anywhere graphical plan file.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 7 && args[0] == "ddl")
            {
                DDLExtract extract = new DDLExtract();
                // A failed connection shows up only in the return value, so the message has to be
                // fetched from GetLastError.
                if (!extract.DBConnect(args[1], args[2], args[3]))
                {
                    Console.WriteLine("Connect failed: " + extract.GetLastError());
                    return 1;
                }

                Console.WriteLine(extract.TableDDL(args[4], args[5], args[6], true));
                return 0;
            }

            if (args.Length == 2 && args[0] == "plan")
            {
                AsaPlan plan;
                using (FileStream stream = File.OpenRead(args[1]))
                {
                    plan = (AsaPlan)new XmlSerializer(typeof(AsaPlan)).Deserialize(stream);
                }

                Console.WriteLine("ASA version: " + plan.AsaVersion);
                Console.WriteLine("Query: " + plan.OriginalQuery);
                // asaQuery is null when the file has no query elements, and the empty array makes
                // the loop run zero times.
                foreach (AsaQuery query in plan.asaQuery ?? new AsaQuery[0])
                {
                    PrintOperators(query.asaOperator, 0);
                }

                return 0;
            }

            Console.WriteLine("usage: ddl SERVER UID PWD DATABASE SCHEMA TABLE | plan FILE");
            return 2;
        }

        private static void PrintOperators(AsaOperator[] operators, int depth)
        {
            // A leaf's child array is null, not empty.
            if (operators == null)
            {
                return;
            }

            foreach (AsaOperator op in operators)
            {
                // Each level adds two spaces: a root at depth 0 prints flush left, its children at
                // two spaces and grandchildren at four.
                Console.WriteLine(new string(' ', 2 * depth) + op.Name + " (" + op.Type + ")");
                PrintOperators(op.asaOperator, depth + 1);
            }
        }
    }
}
