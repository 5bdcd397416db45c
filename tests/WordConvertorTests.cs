/*
 * These xUnit tests drive WordConvertor through Init, its drawing calls and Save, then reopen the
 * saved file read-only with the Open XML SDK and check the elements written. Page, frame, indent
 * and spacing values come out at 20 times the input, and font sizes at twice the input. VML shape
 * styles keep the input values with two decimals. Two builds run under a culture with a comma
 * decimal separator to show that numbers are written the same whatever the culture. Bad calls are
 * checked to return false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PDFCoreHelper;
using Xunit;
using Vml = DocumentFormat.OpenXml.Vml;

namespace PDFCoreHelper.Tests
{
    public class WordConvertorTests
    {
        // A 1 x 1 red PNG.
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC";

        /// <summary>
        /// A fresh GUID name in the temp folder keeps each build's file apart from every other
        /// test's file.
        /// </summary>
        static string NewPath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
        }

        // Init, the given calls, Save; then the saved file opened for reading.
        static WordprocessingDocument Build(Action<WordConvertor> calls, string path = null)
        {
            // Passing a path lets a test prepare the file beforehand.
            path = path ?? NewPath();
            WordConvertor word = new WordConvertor();
            Assert.True(word.Init(path));
            calls(word);
            Assert.True(word.Save());
            // The caller owns the returned document and disposes it through using.
            return WordprocessingDocument.Open(path, false);
        }

        static Body BodyOf(WordprocessingDocument doc)
        {
            return doc.MainDocumentPart.Document.Body;
        }

        // Build under a culture that writes decimals with a comma.
        static WordprocessingDocument BuildWithCommaDecimals(Action<WordConvertor> calls)
        {
            CultureInfo before = CultureInfo.CurrentCulture;
            // InvariantCulture is read-only, so a clone is changed instead, and only its decimal
            // separator differs.
            CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
            try
            {
                return Build(calls);
            }
            finally
            {
                // The culture is restored in finally, so an assertion failing inside the calls
                // does not leave the comma culture in place for later code.
                CultureInfo.CurrentCulture = before;
            }
        }

        [Fact]
        public void InitAndSaveReplaceTheFileWithADefaultPage()
        {
            string path = NewPath();
            // The junk content shows that Init replaces an existing file rather than opening it.
            File.WriteAllText(path, "not a document");
            using WordprocessingDocument doc = Build(w => { }, path);
            Body body = BodyOf(doc);
            // Section properties must be the body's last child.
            SectionProperties sect = Assert.IsType<SectionProperties>(body.LastChild);
            PageSize size = sect.GetFirstChild<PageSize>();
            Assert.Equal(10320u, size.Width.Value);
            Assert.Equal(14560u, size.Height.Value);
            PageMargin margin = sect.GetFirstChild<PageMargin>();
            Assert.Equal(0, margin.Top.Value);
            Assert.Equal(0u, margin.Left.Value);
        }

        [Fact]
        public void SetPageSizeOnlyGrowsThePage()
        {
            using WordprocessingDocument doc = Build(w =>
            {
                // The second call's smaller width is ignored and its larger height is taken. Width
                // max(600, 500) × 20 gives 12000, and height max(800, 900) × 20 gives 18000.
                Assert.True(w.SetPageSize(600, 800));
                Assert.True(w.SetPageSize(500, 900));
            });
            PageSize size = BodyOf(doc).Descendants<PageSize>().Single();
            Assert.Equal(12000u, size.Width.Value);
            Assert.Equal(18000u, size.Height.Value);
        }

        [Fact]
        public void AddParaTextForLayoutWritesAFramedParagraph()
        {
            using WordprocessingDocument doc = Build(w => Assert.True(w.AddParaTextForLayout("Title", 12, "Arial", "FF0000", 300, 50, 40, 1, 0, 1, 18)));
            Paragraph para = BodyOf(doc).Elements<Paragraph>().Single();
            FrameProperties frame = para.ParagraphProperties.FrameProperties;
            // Width 300, x 50 and y 40, each times 20, give 6000, 1000 and 800. Line spacing 18
            // gives 360 with an exact rule.
            Assert.Equal("6000", frame.Width.Value);
            Assert.Equal("1000", frame.X.Value);
            Assert.Equal("800", frame.Y.Value);
            SpacingBetweenLines spacing = para.ParagraphProperties.SpacingBetweenLines;
            Assert.Equal("360", spacing.Line.Value);
            Assert.Equal(LineSpacingRuleValues.Exact, spacing.LineRule.Value);
            Run run = para.Elements<Run>().Single();
            Assert.Equal("Title", run.InnerText);
            RunProperties props = run.RunProperties;
            Assert.Equal("Arial", props.RunFonts.Ascii.Value);
            Assert.Equal("FF0000", props.Color.Val.Value);
            // Font size 12 is written doubled as 24. The flags 1, 0, 1 map to bold, italic and
            // single underline in that order.
            Assert.Equal("24", props.FontSize.Val.Value);
            Assert.True(props.Bold.Val.Value);
            Assert.False(props.Italic.Val.Value);
            Assert.Equal(UnderlineValues.Single, props.Underline.Val.Value);

            // Fractional measures are written as whole numbers, whatever the culture.
            using WordprocessingDocument fractional = BuildWithCommaDecimals(w => Assert.True(w.AddParaTextForLayout("Title", 10.25f, "Arial", "000000", 100.5f, 10.33f, 5, 0, 0, 0, 12.3f)));
            para = BodyOf(fractional).Elements<Paragraph>().Single();
            // 10.33 × 20 is 206.6, written as 207 with no comma even though the current culture
            // uses one. 12.3 × 20 gives 246.
            Assert.Equal("207", para.ParagraphProperties.FrameProperties.X.Value);
            Assert.Equal("246", para.ParagraphProperties.SpacingBetweenLines.Line.Value);
            // 10.25 doubled is 20.5, which this expectation pins at 20 rather than 21.
            Assert.Equal("20", para.Elements<Run>().Single().RunProperties.FontSize.Val.Value);
        }

        [Fact]
        public void AddParaTextForEditIndentsAndSpacesBefore()
        {
            using WordprocessingDocument doc = Build(w => Assert.True(w.AddParaTextForEdit("Body", 10, "Arial", "000000", 300, 30, 15, 0, 0, 0, 14)));
            ParagraphProperties props = BodyOf(doc).Elements<Paragraph>().Single().ParagraphProperties;
            Assert.Null(props.FrameProperties);
            // Unlike the layout call, no frame is written. x 30 becomes a left indent of 600, and
            // y 15 becomes a space before of 300.
            Assert.Equal("600", props.Indentation.Left.Value);
            Assert.Equal("300", props.SpacingBetweenLines.Before.Value);
        }

        [Fact]
        public void AddRunTextAppendsAPreservedRunToTheLastParagraph()
        {
            using WordprocessingDocument doc = Build(w =>
            {
                Assert.True(w.AddParaTextForEdit("Body", 10, "Arial", "000000", 300, 0, 0, 0, 0, 0, 14));
                Assert.True(w.AddRunText(" more ", 10, "Arial", "0000FF", 0, 1, 0));
            });
            Run[] runs = BodyOf(doc).Elements<Paragraph>().Single().Elements<Run>().ToArray();
            // The run goes into the existing paragraph, so there is still one paragraph, now with
            // two runs.
            Assert.Equal(2, runs.Length);
            Text text = runs[1].GetFirstChild<Text>();
            Assert.Equal(" more ", text.Text);
            // Preserve keeps the leading and trailing spaces of the run's text from being
            // collapsed when the XML is read.
            Assert.Equal(SpaceProcessingModeValues.Preserve, text.Space.Value);
            Assert.True(runs[1].RunProperties.Italic.Val.Value);
        }

        [Fact]
        public void AddParaImageAddsAPartAndALimitedRotatedShape()
        {
            using WordprocessingDocument doc = Build(w =>
            {
                Assert.True(w.SetPageSize(600, 800));
                Assert.True(w.AddParaImage(Png, 1, 10, 20, 700, 100, 90));
            });
            // Each successful image call adds one image part, whose content type comes from the
            // format number.
            ImagePart part = doc.MainDocumentPart.ImageParts.Single();
            Assert.Equal("image/png", part.ContentType);
            Vml.Shape shape = BodyOf(doc).Elements<Paragraph>().Single().Descendants<Vml.Shape>().Single();
            Assert.Equal(doc.MainDocumentPart.GetIdOfPart(part), shape.GetFirstChild<Vml.ImageData>().RelationshipId.Value);
            // Width 700 exceeds the 600-wide page set above and is limited to 600, while the
            // height is kept.
            Assert.Contains("width:600.00pt;height:100.00pt;", shape.Style.Value);
            // 90 degrees is written in 1/65536-degree units: 90 × 65536 = 5898240.
            Assert.Contains("rotation:5898240.00f;", shape.Style.Value);

            // Without SetPageSize the limit is the default page, and the style keeps decimal points.
            using WordprocessingDocument unsized = BuildWithCommaDecimals(w => Assert.True(w.AddParaImage(Png, 1, 10.5f, 20, 200, 100, 0)));
            shape = BodyOf(unsized).Descendants<Vml.Shape>().Single();
            // 10.5 is written as 10.50, with a point despite the comma culture. Width 200 fits the
            // default page and is kept.
            Assert.Contains("margin-left:10.50pt;margin-top:20.00pt;z-index:-3;width:200.00pt;height:100.00pt;", shape.Style.Value);
        }

        [Fact]
        public void AddRunImageAppendsAnImageRunToTheLastParagraph()
        {
            using WordprocessingDocument doc = Build(w =>
            {
                Assert.True(w.AddParaTextForLayout("Title", 12, "Arial", "000000", 300, 0, 0, 0, 0, 0, 18));
                // Format 2 gives a JPEG content type even though these bytes are PNG, so only the
                // format number decides the type.
                Assert.True(w.AddRunImage(Png, 2, 10, 20, 100, 50));
            });
            Run[] runs = BodyOf(doc).Elements<Paragraph>().Single().Elements<Run>().ToArray();
            Assert.Equal(2, runs.Length);
            string id = runs[1].Descendants<Vml.ImageData>().Single().RelationshipId.Value;
            // The run's image data refers to its part by relationship id.
            Assert.Equal("image/jpeg", doc.MainDocumentPart.GetPartById(id).ContentType);
        }

        [Fact]
        public void AddBreakWritesAPageBreakParagraph()
        {
            using WordprocessingDocument doc = Build(w => Assert.True(w.AddBreak()));
            Break pageBreak = BodyOf(doc).Elements<Paragraph>().Single().Descendants<Break>().Single();
            Assert.Equal(BreakValues.Page, pageBreak.Type.Value);
        }

        [Fact]
        public void BadBase64LeavesNoPartBehindForLaterImages()
        {
            using WordprocessingDocument doc = Build(w =>
            {
                Assert.True(w.SetPageSize(600, 800));
                // Invalid base64 makes the call return false, and the part count below shows that
                // it added no part.
                Assert.False(w.AddParaImage("!!notbase64", 1, 100, 200, 200, 100, 0));
                Assert.True(w.AddParaImage(Png, 1, 100, 200, 200, 100, 0));
                Assert.True(w.AddRunImage(Png, 1, 100, 200, 200, 100));
            });
            // Only the two successful calls left a part.
            Assert.Equal(2, doc.MainDocumentPart.ImageParts.Count());
        }

        [Fact]
        public void InitResetsThePageSizeOfThePreviousDocument()
        {
            WordConvertor word = new WordConvertor();
            Assert.True(word.Init(NewPath()));
            Assert.True(word.SetPageSize(600, 800));
            Assert.True(word.Save());
            string second = NewPath();
            // A second Init on the same object starts over with the default page instead of
            // keeping 600 by 800.
            Assert.True(word.Init(second));
            Assert.True(word.Save());
            using WordprocessingDocument doc = WordprocessingDocument.Open(second, false);
            PageSize size = BodyOf(doc).Descendants<PageSize>().Single();
            Assert.Equal(10320u, size.Width.Value);
            Assert.Equal(14560u, size.Height.Value);
        }

        [Fact]
        public void MistakesReturnFalse()
        {
            WordConvertor word = new WordConvertor();
            // Before Init there is no document, so these calls return false.
            Assert.False(word.AddBreak());
            Assert.False(word.Save());
            // A path inside a directory that does not exist makes Init fail.
            Assert.False(word.Init(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "a.docx")));

            Assert.True(word.Init(NewPath()));
            // Run calls need an existing paragraph, and right after Init there is none.
            Assert.False(word.AddRunText("x", 10, "Arial", "000000", 0, 0, 0));
            Assert.False(word.AddRunImage(Png, 1, 0, 0, 10, 10));
            // Format 3 is neither PNG (1) nor JPEG (2), so the image is refused.
            Assert.False(word.AddParaImage(Png, 3, 0, 0, 10, 10, 0));
            // The refused calls leave the document usable, and it still saves.
            Assert.True(word.Save());
        }
    }
}
