/*
 * Writes one .docx from two command-line arguments by passing a picture file, as base64, through
 * every WordConvertor call in order from Init to Save, and prints each call's true or false
 * result. The text run and the image run join the paragraph written just before them. The break
 * puts the last paragraph onto a second page.
 */
using System;
using System.IO;
using PDFCoreHelper;

namespace Example
{
    /// <summary>
    /// Builds one .docx with every WordConvertor call:
    /// dotnet run --project example -- OUT.docx PICTURE.png
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- OUT.docx PICTURE.png|.jpg|.jpeg");
                // Exit code 2 marks a wrong argument count, and no document is started.
                return 2;
            }
            string picture = Convert.ToBase64String(File.ReadAllBytes(args[1]));
            string extension = Path.GetExtension(args[1]).ToLowerInvariant();
            // Any extension other than .png, including none at all, is passed as JPEG.
            int imgformat = extension == ".png" ? (int)WordConvertor.image_format.IMAGE_PNG : (int)WordConvertor.image_format.IMAGE_JPEG;

            WordConvertor word = new WordConvertor();
            // Init must run first, because every call after it writes into the document it starts.
            Console.WriteLine("Init: " + word.Init(args[0]));
            Console.WriteLine("SetPageSize: " + word.SetPageSize(600, 800));
            Console.WriteLine("AddParaTextForLayout: " + word.AddParaTextForLayout("Positioned title", 16, "Arial", "1F3864", 400, 50, 40, 1, 0, 0, 20));
            // This run is appended to the positioned title's paragraph rather than starting a new
            // one. Its flags are bold 0, italic 1 and underline 1.
            Console.WriteLine("AddRunText: " + word.AddRunText(" and a run after it", 12, "Arial", "C00000", 0, 1, 1));
            Console.WriteLine("AddParaImage: " + word.AddParaImage(picture, imgformat, 50, 100, 200, 150, 0));
            Console.WriteLine("AddRunImage: " + word.AddRunImage(picture, imgformat, 300, 100, 100, 75));
            Console.WriteLine("AddBreak: " + word.AddBreak());
            Console.WriteLine("AddParaTextForEdit: " + word.AddParaTextForEdit("Flowing text on page two", 12, "Times New Roman", "000000", 500, 50, 40, 0, 0, 0, 16));
            Console.WriteLine("Save: " + word.Save());
            return 0;
        }
    }
}
