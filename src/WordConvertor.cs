/*
 * Builds a Word .docx file with the Open XML SDK from text and images that carry page positions.
 * Init creates the package on disk and resets the shared state. Callers then append paragraphs,
 * runs, page breaks and images to an in-memory Body. Save adds the section properties, attaches
 * the Body to the main part and closes the package. The shared state is the last appended
 * paragraph (the target of the run methods), an image counter that names relationships and shapes,
 * and the largest page size seen. Sizes are multiplied by 20 into twentieths of a point, and font
 * sizes are doubled into half-points.
 */
using System;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System.IO;
using System.Globalization;

namespace PDFCoreHelper
{
    /// <summary>
    /// 转人为word文档
    /// </summary>
    public class WordConvertor
    {
        /// <summary>
        /// The value is passed as a plain int named imgformat: 1 selects PNG and 2 selects JPEG.
        /// The image methods reject any other number.
        /// </summary>
        public enum image_format
        {
            IMAGE_PNG = 1,
            IMAGE_JPEG = 2,
        }
        /// <summary>
        /// The package stays open from Init until Save closes it.
        /// </summary>
        WordprocessingDocument m_wpDoc;
        /// <summary>
        /// The image parts are added under this part, and Save assigns the Document to it.
        /// </summary>
        MainDocumentPart m_mainDoc;
        /// <summary>
        /// The Document and Body are built only in memory. The Body joins the package only when
        /// Save attaches it.
        /// </summary>
        Document m_document;
        Body m_body;
        /// <summary>
        /// This is the paragraph that AddRunText and AddRunImage append to. AddBreak, both
        /// text-paragraph methods and AddParaImage replace it. After Init it is null, so the run
        /// methods return false until a paragraph exists.
        /// </summary>
        Paragraph m_lastParagraph;
        /// <summary>
        /// Init sets this flag, and every other public method returns false while it is unset.
        /// </summary>
        bool m_isInit;
        /// <summary>
        /// A value of 0 means no size has been set yet, and Save then falls back to 10320 by 14560.
        /// </summary>
        int m_pageWidth;//单位 世界尺寸 20
        int m_pageHeight;//单位 世界尺寸 20
        /// <summary>
        /// This counter numbers the next image, for example rId1 and _x00001 for the first one. It
        /// starts at 1, Init resets it, and it advances only after an image has been added.
        /// </summary>
        int m_nImageIndex=1;
        /// <summary>
        /// word定位一个像素=20个单位
        /// </summary>
        /// <param name="pixel"></param>
        /// <param name="resolution"></param>
        /// <returns></returns>
        float pixel_to_word(float pixel, float resolution)
        {           
            // The resolution is ignored, and the value is simply scaled by 20. For example, 516
            // becomes 10320.
            return pixel*20;
        }

        float word_to_pixel(float word, float resolution)
        {
            // This is the inverse of pixel_to_word, so 10320 becomes 516. The resolution is also
            // ignored here.
            return word/20;
        }
        /// <summary>
        /// 字体大小 一个像素=2个单位
        /// </summary>
        /// <param name="pixelSize"></param>
        /// <returns></returns>
        float fontsize_to_word(float pixelSize)
        {          
            // The result is a Word font size in half-points. For example, 10.5 becomes 21 and 12
            // becomes 24.
            return pixelSize *2;
        }
        /// <summary>
        /// 初始化word文档
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool Init(string fileName)
        {
            // Any failure, for example a file that cannot be deleted, returns false and leaves
            // m_isInit unchanged.
            try
            {
                // A previous document that was not saved is closed, so its file is not left open.
                m_wpDoc?.Dispose();
                // Any existing file at the path is removed before the new package is created
                // there.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                // The state is reset so that the new document starts again at image rId1, has no
                // target paragraph and has an unset page size.
                m_nImageIndex = 1;
                m_lastParagraph = null;
                m_pageWidth = 0;
                m_pageHeight = 0;
                // A fresh Document and Body are created so that no content from an earlier
                // document carries over.
                m_document = new Document();
                m_body = new Body();
                // The package now exists on disk, but its main part has no Document until Save
                // runs.
                m_wpDoc = WordprocessingDocument.Create(fileName, WordprocessingDocumentType.Document);
                m_mainDoc = m_wpDoc.AddMainDocumentPart();               
                m_isInit = true;
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 保存word文档
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            try
            {
                // Calling Save without a successful Init writes nothing and returns false.
                if (!m_isInit)
                {
                    return false;
                }
                // The defaults apply when SetPageSize was never called: 10320 by 14560 twentieths,
                // which is 516 by 728 points.
                m_pageWidth = m_pageWidth == 0 ? 10320 : m_pageWidth;
                m_pageHeight = m_pageHeight == 0 ? 14560 : m_pageHeight;
                UInt32Value width = new UInt32Value((uint)m_pageWidth);
                UInt32Value height = new UInt32Value((uint)m_pageHeight);
                // The section properties are appended after all paragraphs, so they become the
                // final section of the body and apply to the whole document.
                SectionProperties sectionProps = new SectionProperties();
                PageSize pageSize = new PageSize(){ Width=width,Height=height};
                // All margins are zero, so positions given to frames, indents and images are
                // measured from the page edge.
                PageMargin pageMargin = new PageMargin() { Top = 0, Right = 0U, Bottom = 0, Left =0U, Header = 0U, Footer = 0U, Gutter = 0U };
                PageNumberType pageNumberType1 = new PageNumberType() { Start = 1 };
                Columns columns1 = new Columns() { Space = "0", Separator = false };
                DocGrid docGrid = new DocGrid() { LinePitch = 1 };
                sectionProps.Append(pageSize);
                sectionProps.Append(pageMargin);
                sectionProps.Append(pageNumberType1);
                sectionProps.Append(columns1);
                sectionProps.Append(docGrid);
                 m_body.Append(sectionProps);
                m_document.Append(m_body);
                // Here the Body finally joins the package, and Close writes the package to the
                // file.
                m_mainDoc.Document = m_document;
                m_wpDoc.Close();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 设置页面大小,单位 世界尺寸
        /// </summary>
        /// <param name="pageWidth"></param>
        /// <param name="pageHeight"></param>
        /// <returns></returns>
        public bool SetPageSize(int pageWidth,int pageHeight)
        {
            if (!m_isInit)
            {
                return false;
            }
            // Each call converts the size by 20 and keeps the larger of the stored and new values,
            // so the page grows to fit the largest page reported. For example, calls with
            // (500,700) and then (600,650) leave 12000 by 14000.
            float w = pixel_to_word(pageWidth,72);
            float h = pixel_to_word(pageHeight, 72);
            // The stored value starts at 0 after Init, so the first positive size always replaces
            // it.
            if (m_pageWidth < w)
            {
                m_pageWidth = (int)w;
            }
            if (m_pageHeight < h)
            {
                m_pageHeight = (int)h;
            }
            return true;
        }
        /// <summary>
        /// 下一页
        /// </summary>
        /// <returns></returns>
        public bool AddBreak()
        {
            if (!m_isInit)
            {
                return false;
            }
            try
            {
                // The page break sits in its own paragraph, which becomes m_lastParagraph.
                // AddRunText called next therefore appends to the paragraph holding the break.
                Break b1 = new Break() { Type = BreakValues.Page };
                Run r1 = new Run();
                r1.Append(b1);
                Paragraph p1 = new Paragraph();                
                p1.Append(r1);
                m_body.Append(p1);
                m_lastParagraph = p1;
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// 添加段落 用于布局
        /// </summary>
        /// <param name="text"></param>
        /// <param name="textSize"></param>
        /// <param name="fontFamily"></param>
        /// <param name="textcolor"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool AddParaTextForLayout(string text, float textSize, string fontFamily, string textcolor, float w, float x, float y, int isbold, int isitalic, int isunderline,float line)
        {
            try
            {
                if (!m_isInit)
                {
                    return false;
                }
                Console.WriteLine("text={3},width={0:F2},x={1:F2},y={2:F2},family={4},textsize={5},line={6}", w, x, y,text,fontFamily,textSize,line);
                // The coordinates are converted to twentieths of a point. For example, x = 36.5
                // becomes 730, which is written as "730".
                float p_xx = pixel_to_word(x,72);
                float p_yy = pixel_to_word(y,72);
                float p_ww = pixel_to_word(w,72);
                float p_line = pixel_to_word(line, 72);
                //定义段落
                Paragraph newPara=new Paragraph();
                ParagraphProperties paraPro = new ParagraphProperties();
                ParagraphStyleId paraS = new ParagraphStyleId() { Val = "Normal" };
                // The frame places the paragraph at an absolute X and Y with a fixed width,
                // outside the normal text flow. The values use invariant culture with no decimals,
                // so the decimal separator never depends on the machine locale.
                FrameProperties f1 = new FrameProperties() { Width = p_ww.ToString("F0", CultureInfo.InvariantCulture), X = p_xx.ToString("F0", CultureInfo.InvariantCulture), Y = p_yy.ToString("F0", CultureInfo.InvariantCulture) };
                WidowControl w1 = new WidowControl() { Val = false };
                AutoSpaceDE a1 = new AutoSpaceDE() { Val = false };
                AutoSpaceDN a2 = new AutoSpaceDN() { Val = false };
                //单倍行距
                SpacingBetweenLines p_space = new SpacingBetweenLines()
                { Before = "0", After = "0", Line = p_line.ToString("F0", CultureInfo.InvariantCulture), LineRule = LineSpacingRuleValues.Exact };
                //缩进
                Indentation i1 = new Indentation() { Left = "0", Right = "0", FirstLine = "0" };
                //左对齐
                Justification jj1 = new Justification() { Val = JustificationValues.Left };
                // The paragraph mark gets the same font, color, spacing and size as the text run.
                ParagraphMarkRunProperties pR1 = new ParagraphMarkRunProperties();
                // Only the Ascii font slot is set. Text that Word handles through other slots,
                // such as East Asian text, uses whatever the style supplies.
                RunFonts fo1 = new RunFonts() { Ascii = fontFamily };
                // The textcolor string is written as the w:color value unchanged.
                Color c1 = new Color() { Val = textcolor };
                Spacing sp1 = new Spacing() { Val = 0 };
                // The font size is computed once and reused for both the paragraph mark and the
                // run.
                float f_size = fontsize_to_word(textSize);
                FontSize fs1 = new FontSize() { Val = f_size.ToString("F0", CultureInfo.InvariantCulture) };
                pR1.Append(fo1);
                pR1.Append(c1);
                pR1.Append(sp1);             
                pR1.Append(fs1);


                // The children are appended in the order the schema sequence for paragraph
                // properties requires, with the style first and the mark run properties last.
                // Reordering them can make the document invalid.
                paraPro.Append(paraS);
                paraPro.Append(f1);
                paraPro.Append(w1);
                paraPro.Append(a1);
                paraPro.Append(a2);
                paraPro.Append(p_space);
                paraPro.Append(i1);
                paraPro.Append(jj1);
                paraPro.Append(pR1);

                Run r1 = new Run();            
                RunProperties rp1 = new RunProperties();
                RunFonts f2 = new RunFonts() { Ascii = fontFamily };             
                Color c2 = new Color() { Val = textcolor };
                Spacing sp2 = new Spacing() { Val = 0 };

                FontSize fs2 = new FontSize() { Val = f_size.ToString("F0", CultureInfo.InvariantCulture) };
                // Bold and italic are always written explicitly. Any flag value other than 1
                // writes them as off.
                Bold bb = new Bold() { Val = isbold == 1 ? true : false };
                Italic it = new Italic() { Val = isitalic == 1 ? true : false };


                rp1.Append(f2);
                rp1.Append(c2);
                rp1.Append(sp2);
                rp1.Append(fs2);
                rp1.Append(bb);
                rp1.Append(it);
                // Underline is written only when the flag is exactly 1.
                if (isunderline == 1)
                {
                    Underline u = new Underline() { Val = UnderlineValues.Single };
                    rp1.Append(u);
                }
                // Unlike AddRunText, this Text has no preserve-space setting, so leading and
                // trailing whitespace is not marked to be kept.
                Text t1 = new Text();
                t1.Text = text;

                r1.Append(rp1);
                r1.Append(t1);

                // The paragraph properties must come before the run inside the paragraph.
                newPara.Append(paraPro);
                newPara.Append(r1);
                m_body.Append(newPara);
                m_lastParagraph = newPara;
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 添加段落 用于编辑
        /// </summary>
        /// <param name="text"></param>
        /// <param name="textSize"></param>
        /// <param name="fontFamily"></param>
        /// <param name="textcolor"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool AddParaTextForEdit(string text, float textSize, string fontFamily, string textcolor, float w, float x, float y, int isbold, int isitalic, int isunderline, float line)
        {
            // There is no frame here. Instead, y becomes the space before the paragraph and x
            // becomes the left indent, so the text stays in the normal flow where it can be
            // edited. The y value is therefore measured from the end of the previous paragraph,
            // not from the top of the page.
            try
            {
                if (!m_isInit)
                {
                    return false;
                }
                Console.WriteLine("text={3},width={0:F2},x={1:F2},y={2:F2},family={4},textsize={5},line={6}", w, x, y, text, fontFamily, textSize, line);
                float p_xx = pixel_to_word(x, 72);
                float p_yy = pixel_to_word(y, 72);
                float p_ww = pixel_to_word(w, 72);
                float p_line = pixel_to_word(line, 72);
                //定义段落
                Paragraph newPara = new Paragraph();
                // This method uses the same properties as the layout version, minus the frame, in
                // the same schema order.
                ParagraphProperties paraPro = new ParagraphProperties();
                ParagraphStyleId paraS = new ParagraphStyleId() { Val = "Normal" };
                WidowControl w1 = new WidowControl() { Val = false };
                AutoSpaceDE a1 = new AutoSpaceDE() { Val = false };
                AutoSpaceDN a2 = new AutoSpaceDN() { Val = false };
                //单倍行距
                SpacingBetweenLines p_space = new SpacingBetweenLines()
                { Before = p_yy.ToString("F0", CultureInfo.InvariantCulture), After = "0", Line = p_line.ToString("F0", CultureInfo.InvariantCulture), LineRule = LineSpacingRuleValues.Exact };
                //缩进
                Indentation i1 = new Indentation() { Left = p_xx.ToString("F0", CultureInfo.InvariantCulture), Right = "0", FirstLine = "0" };
                //左对齐
                Justification jj1 = new Justification() {  Val = JustificationValues.Left };
                ParagraphMarkRunProperties pR1 = new ParagraphMarkRunProperties();
                RunFonts fo1 = new RunFonts() { Ascii = fontFamily };
                Color c1 = new Color() { Val = textcolor };
                Spacing sp1 = new Spacing() { Val = 0 };
                float f_size = fontsize_to_word(textSize);
                FontSize fs1 = new FontSize() { Val = f_size.ToString("F0", CultureInfo.InvariantCulture) };
                pR1.Append(fo1);
                pR1.Append(c1);
                pR1.Append(sp1);
                pR1.Append(fs1);


                paraPro.Append(paraS);
                paraPro.Append(w1);
                paraPro.Append(a1);
                paraPro.Append(a2);
                paraPro.Append(p_space);
                paraPro.Append(i1);
                paraPro.Append(jj1);
                paraPro.Append(pR1);

                Run r1 = new Run();
                RunProperties rp1 = new RunProperties();
                RunFonts f2 = new RunFonts() { Ascii = fontFamily };
                Color c2 = new Color() { Val = textcolor };
                Spacing sp2 = new Spacing() { Val = 0 };

                FontSize fs2 = new FontSize() { Val = f_size.ToString("F0", CultureInfo.InvariantCulture) };
                Bold bb = new Bold() { Val = isbold == 1 ? true : false };
                Italic it = new Italic() { Val = isitalic == 1 ? true : false };


                rp1.Append(f2);
                rp1.Append(c2);
                rp1.Append(sp2);
                rp1.Append(fs2);
                rp1.Append(bb);
                rp1.Append(it);
                if (isunderline == 1)
                {
                    Underline u = new Underline() { Val = UnderlineValues.Single };
                    rp1.Append(u);
                }
                Text t1 = new Text();
                t1.Text = text;

                r1.Append(rp1);
                r1.Append(t1);

                newPara.Append(paraPro);
                newPara.Append(r1);
                m_body.Append(newPara);
                m_lastParagraph = newPara;
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 添加text到本段落
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool AddRunText(string text,float textSize, string fontFamily, string textcolor,
            int isbold, int isitalic, int isunderline)
        {
            try
            {
                if (!m_isInit)
                {
                    return false;
                }
                // A run needs an existing paragraph to join, so this returns false right after
                // Init and before any paragraph is added.
                if (null == m_lastParagraph)
                {
                    return false;
                }
                //定义Run
                Run r = new Run();
                RunProperties rp = new RunProperties();
                RunFonts f = new RunFonts() { Ascii = fontFamily };
                Color c = new Color() { Val = textcolor };
                Spacing sp = new Spacing() { Val = 0 };
                float f_size = fontsize_to_word(textSize);
                FontSize fs = new FontSize() { Val = f_size.ToString("F0", CultureInfo.InvariantCulture) };
                Bold bb = new Bold() { Val = isbold == 1 ? true:false  };
                Italic it = new Italic() { Val = isitalic == 1 ? true : false };
                rp.Append(f);
                rp.Append(c);
                rp.Append(sp);
                rp.Append(fs);
                rp.Append(bb);
                rp.Append(it);
                if (isunderline == 1)
                {
                    Underline u = new Underline() { Val = UnderlineValues.Single };
                    rp.Append(u);
                }
                // Preserve keeps spaces at run boundaries. For example, "Hello " followed by
                // "world" keeps the space between them.
                Text t = new Text() { Space = SpaceProcessingModeValues.Preserve };
                t.Text =text;
                r.Append(rp);
                r.Append(t);
                // The run is appended after the paragraph's existing runs. When the last paragraph
                // holds an image, the text follows the picture run.
                m_lastParagraph.Append(r);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 添加图片段落
        /// </summary>
        /// <param name="base64string"></param>
        /// <param name="imgformat"></param>
        /// <param name="marginLeft"></param>
        /// <param name="marginTop"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="rotation"></param>
        /// <returns></returns>
        public bool AddParaImage(string base64string,int imgformat,float marginLeft,float marginTop,float width,float height,float rotation)
        {
            try
            {
                if (!m_isInit)
                {
                    return false;
                }
                Console.WriteLine("marginLeft={0:F2},marginTop={1:F2},width={2:F2},heigh={3:F2}", marginLeft, marginTop, width, height);
                // The relationship id comes from the counter, so the first image is rId1, the next
                // rId2, and so on.
                string image_relation_id = "rId" + m_nImageIndex.ToString();
                string content_type=null;
                // An unknown format returns false before any part is created or the counter
                // changes.
                if (imgformat == (int)image_format.IMAGE_JPEG)
                {
                    content_type = "image/jpeg";                  
                }
                else if(imgformat == (int)image_format.IMAGE_PNG)
                {
                    content_type = "image/png";                 
                }
                else
                {
                    return false;
                }
                // The base64 string is decoded here. Invalid or null input throws, the catch turns
                // this into false, and no image part has been added yet.
                System.IO.Stream imgStream = GetBinaryDataStream(base64string);
                // The image part is created under the main part with this id, and FeedData copies
                // the decoded bytes into it.
                ImagePart img = m_mainDoc.AddNewPart<ImagePart>(content_type, image_relation_id);
                img.FeedData(imgStream);
                imgStream.Close();
                Run r1 = new Run();                
                RunProperties runProperties1 = new RunProperties();
                NoProof noProof1 = new NoProof() { Val = true };
                runProperties1.Append(noProof1);

                float p_width = width;
                float p_height = height;
                // Size is limited to the page size known at the time of this call, compared in
                // twentieths of a point. Before SetPageSize that is the default page Save writes.
                // For example, width 600 against a page of 10320 becomes 516.
                int pageWidth = m_pageWidth == 0 ? 10320 : m_pageWidth;
                int pageHeight = m_pageHeight == 0 ? 14560 : m_pageHeight;
                // The check is done in twentieths of a point, and the clamped value is converted
                // back by dividing by 20. For example, a height of 800 gives 16000, which is over
                // 14560, so the height becomes 728.
                if (pixel_to_word(p_width,72) > pageWidth)
                {
                    p_width = word_to_pixel(pageWidth,72);
                }
                if (pixel_to_word(p_height, 72) > pageHeight)
                {
                    p_height = word_to_pixel(pageHeight, 72);
                }
                // The VML style places the image absolutely relative to the page, in points, at
                // z-index -3 behind the text. Rotation is written in 16.16 fixed-point units with
                // the f suffix, so 90 degrees becomes 5898240f.
                string image_style = string.Format(CultureInfo.InvariantCulture, "position:absolute;margin-left:{0:F2}pt;margin-top:{1:F2}pt;z-index:-3;width:{2:F2}pt;height:{3:F2}pt;mso-position-horizontal:absolute;mso-position-horizontal-relative:page;mso-position-vertical:absolute;mso-position-vertical-relative:page;rotation:{4:F2}f;",                    
                     marginLeft, marginTop,p_width, p_height,rotation*65536);
                // The shape id uses the same counter as the relationship id. The shape type points
                // to the standard picture shape type, t75.
                DocumentFormat.OpenXml.Vml.Shape shape1 = new DocumentFormat.OpenXml.Vml.Shape() { Id = "_x0000" + m_nImageIndex.ToString(), Style = image_style, Type = "#_x0000_t75" };
                // This declares the v prefix so the VML shape and its image data serialize under
                // the VML namespace.
                shape1.AddNamespaceDeclaration("v", "urn:schemas-microsoft-com:vml");
                DocumentFormat.OpenXml.Vml.ImageData imageData1 = new DocumentFormat.OpenXml.Vml.ImageData();
                // The relationship id is what links the shape to the image part that holds its
                // bytes.
                imageData1.RelationshipId = image_relation_id;
                shape1.Append(imageData1);
                Picture picture1 = new Picture();
                picture1.Append(shape1);
                r1.Append(runProperties1);
                r1.Append(picture1);

                //定义段落
                Paragraph newPara = new Paragraph();
                // The paragraph only anchors the absolutely positioned picture. Its spacing and
                // indents are zero, so it adds as little as possible to the flow.
                ParagraphProperties paraPro = new ParagraphProperties();
                ParagraphStyleId paraS = new ParagraphStyleId() { Val = "Normal" };
                //单倍行距
                SpacingBetweenLines p_space = new SpacingBetweenLines()
                { Before = "0", After = "0", Line = "0", LineRule = LineSpacingRuleValues.Auto };
                //缩进
                Indentation i1 = new Indentation() { Left = "0", Right = "0", FirstLine = "0" };
                //左对齐
                Justification jj1 = new Justification() { Val = JustificationValues.Left };
                paraPro.Append(paraS);
                paraPro.Append(p_space);
                paraPro.Append(i1);
                paraPro.Append(jj1);
                newPara.Append(paraPro);
                newPara.Append(r1);
                m_body.Append(newPara);
                // The counter advances only after every step has succeeded, so the next image gets
                // a new id.
                m_nImageIndex++;
                m_lastParagraph = newPara;
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// 添加图片到本Run
        /// </summary>
        /// <param name="base64string"></param>
        /// <param name="imgformat"></param>
        /// <param name="marginLeft"></param>
        /// <param name="marginTop"></param>
        /// <param name="width"></param>
        /// <param name="heigh"></param>
        /// <returns></returns>
        public bool AddRunImage(string base64string, int imgformat, float marginLeft, float marginTop, float width, float heigh)
        {
            // This works like AddParaImage but appends the picture run to the last paragraph. It
            // applies no rotation and does not limit the size to the page.
            try
            {
                if (!m_isInit)
                {
                    return false;
                }
                if (null == m_lastParagraph)
                {
                    return false;
                }
                string image_relation_id = "rId" + m_nImageIndex.ToString();
                string content_type = null;
                if (imgformat == (int)image_format.IMAGE_JPEG)
                {
                    content_type = "image/jpeg";
                }
                else if (imgformat == (int)image_format.IMAGE_PNG)
                {
                    content_type = "image/png";
                }
                else
                {
                    return false;
                }
                System.IO.Stream imgStream = GetBinaryDataStream(base64string);
                ImagePart img = m_mainDoc.AddNewPart<ImagePart>(content_type, image_relation_id);
                img.FeedData(imgStream);
                imgStream.Close();
                Run r = new Run();
                RunProperties runProperties = new RunProperties();
                NoProof noProof1 = new NoProof() { Val = true };
                runProperties.Append(noProof1);
                Picture picture = new Picture();
                // The width and height are used as given, with no comparison against the page
                // size.
                string image_style = string.Format(CultureInfo.InvariantCulture, "position:absolute;margin-left:{0:F2}pt;margin-top:{1:F2}pt;z-index:-3;width:{2:F2}pt;height:{3:F2}pt;mso-position-horizontal:absolute;mso-position-horizontal-relative:page;mso-position-vertical:absolute;mso-position-vertical-relative:page",
             marginLeft, marginTop, width, heigh);
                DocumentFormat.OpenXml.Vml.Shape shape = new DocumentFormat.OpenXml.Vml.Shape() { Id = "_x0000" + m_nImageIndex.ToString(), Style = image_style, Type = "#_x0000_t75"};
                shape.AddNamespaceDeclaration("v", "urn:schemas-microsoft-com:vml");
                DocumentFormat.OpenXml.Vml.ImageData imageData = new DocumentFormat.OpenXml.Vml.ImageData();
                imageData.RelationshipId = image_relation_id;
                shape.Append(imageData);
                picture.Append(shape);
                r.Append(runProperties);
                r.Append(picture);
                // The picture run joins the last paragraph, and m_lastParagraph is left unchanged.
                m_lastParagraph.Append(r);
                m_nImageIndex++;
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }       
        private Stream GetBinaryDataStream(string base64String)
        {
            // The whole decoded image is held in memory. A null or malformed string throws here,
            // and the calling methods catch that as a false result.
            return new MemoryStream(Convert.FromBase64String(base64String));
        }
    }
}
