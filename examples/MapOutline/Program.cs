using System;
using MineTro.Data;
using MineTro.Utils.Logging;
using EvreRen;

namespace MapOutline
{
    /// <summary>
    /// Makes a map with a few branches, saves it to the file named on the command line, opens that
    /// file again through the EvreRen import plug-in (as the application does) and prints the
    /// outline of every map in it.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: MapOutline <file.nmind>");
                return 2;
            }
            string file = args[0];
            // The application's start-up gives the data model its logger; reading logs through it.
            Logger.Shared = new Logger();

            NMMapsDoc doc = NMMapsDoc.CreateDefaultDocument();
            NMMapBranch root = doc.Maps[0].Root;
            root.EnclosedTextArea.Text.String = "Holiday";
            NMMapBranch travel = root.CreateChild();
            travel.EnclosedTextArea.Text.String = "Travel";
            travel.CreateChild().EnclosedTextArea.Text.String = "Train tickets";
            travel.CreateChild(GRAPHIC_CLASS.OVAL).EnclosedTextArea.Text.String = "Ferry";
            root.CreateChild(GRAPHIC_CLASS.LINE).EnclosedTextArea.Text.String = "Packing list";
            doc.Save(file, true);
            Console.WriteLine("saved {0}", file);

            IImport import = new ImportEvreRen();
            if (!import.CanImportDocument(file))
            {
                Console.Error.WriteLine("{0} is not a document EvreRen can open", file);
                return 1;
            }
            int lastPercent = -1;
            import.ImportProgressChanged += delegate(object sender, System.ComponentModel.ProgressChangedEventArgs e)
            {
                lastPercent = e.ProgressPercentage;
            };
            NMMapsDoc opened = import.ImportDocument(file);
            Console.WriteLine("opened {0} (read {1}%)", opened.Filename, lastPercent);
            foreach (NMMap map in opened.Maps)
                PrintBranch(map.Root, 0);
            return 0;
        }

        static void PrintBranch(NMMapBranch branch, int depth)
        {
            Console.WriteLine("{0}- {1} [{2}]", new string(' ', depth * 2), branch.EnclosedTextArea.Text.String, branch.BranchType);
            foreach (NMMapBranch child in branch.Children)
                PrintBranch(child, depth + 1);
        }
    }
}
