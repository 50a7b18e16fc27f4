/*
 * Adds charts, drawings, images, diagram data, VML drawings, OLE objects, form controls and
 * external workbook links to one named worksheet of an existing spreadsheet file. It writes XML
 * strings and file contents that the caller has already prepared into new Open XML parts, under
 * relationship ids the caller chooses. The file's bytes are kept first. The workbook XML may then
 * be replaced by the caller's text, keeping the file's own calcId and sheet list, or it may get an
 * externalReferences list. If adding a new drawings part, or anything after it, fails, a fallback
 * writes the same content into the sheet's existing drawing and VML parts. Any error restores the
 * saved bytes and is rethrown.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Drawing = DocumentFormat.OpenXml.Spreadsheet.Drawing;
using Spreadsheet = DocumentFormat.OpenXml.Spreadsheet;



namespace MyInterop4._0
{
    public partial class MyDotNetClass4 : IMyDotNetInterface4
    {
        /// <summary>
        /// COM-visible entry point. SizeParamIndex gives each array's length argument by its
        /// zero-based position, so the marshaller knows how many elements to copy:
        /// VecChartInfooArray is parameter 5 and vecChartInfooLen is parameter 6. The loops below
        /// run to these length arguments, not to the array lengths. A managed caller that passes a
        /// length larger than its array gets an IndexOutOfRangeException. Every relationship id
        /// passed in has to be free in the part it is added to, because AddNewPart throws on an id
        /// that is already used.
        /// </summary>
        public void CreateExcelChart(string sourceFilePath, string Workbooktagss, string FinalSheetName, string drawingtags, string drawingRid, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] VecChartInfoo[] VecChartInfooArray, Int32 vecChartInfooLen, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 8)] VecDataXmlInfoo[] VecDataXmlInfoArray, Int32 vecDataXmlInfoLen, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 10)] vecDataXmlRelsImageInfo[] vecDataXmlRelsImageIfoArray, Int32 vecDataImgLen, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 12)] vecSimpleImageInfo[] vecSimpleImageInfoArray, Int32 vecSimImageLen, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 14)] vecVmlDrawingXmlTagInfo[] vecVmlDrawingXmlTagInfoArray, Int32 vmlDrawXmlTagArraySize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 16)] vecVmlDrawingXmlRelsImgInfo[] vmlDrawingXmlRelsImageInfoArray, Int32 vmlDrawXmlRelsImageArraySize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 18)] ExternalLinkInfo[] ExternalLinkInfoArray, Int32 ExternalLinkArraySize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 20)] vecOLEObjectInfo[] vecOLEObjectInfoArray, Int32 OLEObjectInfoSize, string sheetOleTag, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 23)] vecFormControlTag[] vecFormControlTagArray, Int32 vecFormControlTagSize, string formcontroltag, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 26)] vecDrawingHyperlinkInfo[] vecDrawingHyperlinkInfoArray, Int32 vecDrawingHyperlinkInfoLen, string calculationCTag, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 29)] chartImg[] VecchartImgArray, Int32 lenchartImg, Int32 commentSize) ////modified to add comment vml pic
        {
            // Every failure ends in the outer catch, which writes the message to the console, puts
            // the file back as it was and passes the error on to the caller.
            byte[] original = File.ReadAllBytes(sourceFilePath);
            // The snapshot is read outside the try. If the file cannot be read, the exception
            // leaves at once, and nothing is restored or written.
            try
            {
                // The file is opened for editing. The package writes its changes back to the file
                // when this using block disposes it. This also happens when an exception leaves
                // the block, which is why the catch below restores the file only after disposal
                // has closed it.
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(sourceFilePath, true))
                {
                    // Every later part lookup and addition goes through this workbook part. Its
                    // XML is edited as text first and is loaded as a DOM only later, at the sheet
                    // lookup.
                    WorkbookPart wbp = document.WorkbookPart;

                    var workbookStr = "";
                    ////if workbook tag is available then only we need to update the workbook.xml of the spreadsheet
                    workbookStr = Workbooktagss;
                    // An empty Workbooktagss leaves the workbook XML as it is. A null one throws
                    // NullReferenceException on Length, so it ends in the outer catch.
                    if (workbookStr.Length != 0)
                    {
                        String WorkbookText = "";
                        // The workbook part is read as raw text. Its DOM has not been loaded yet,
                        // so the text written back below is what wbp.Workbook will parse later.
                        using (Stream stream = wbp.GetStream())
                        {
                            using (StreamReader streamReader = new StreamReader(stream))
                            {
                                WorkbookText = streamReader.ReadToEnd();
                            }
                        }

                        // Copies the file's own calcId into the caller's XML. The marker `<calcPr
                        // calcId="` is 16 characters long, so the value starts at calcStartIndex +
                        // 16 and runs to the first `"/>` after it. Example: with the marker at 500
                        // and `"/>` at 522, Substring(516, 6) takes the six characters in between.
                        // The test is > 0, so a match at index 0 counts as absent.
                        int calcStartIndex = WorkbookText.IndexOf("<calcPr calcId=\"");
                        if (calcStartIndex > 0)
                        {
                            // If calcPr has further attributes after calcId, the first `"/>` lies
                            // beyond them. calcValue then holds those attributes too, and they are
                            // carried over with the value.
                            int calcEndIndex = WorkbookText.IndexOf("\"/>", calcStartIndex);
                            string calcValue = WorkbookText.Substring(calcStartIndex + 16, calcEndIndex - calcStartIndex - 16);
                            // The caller's calcPr is found the same way. When the caller's XML has
                            // no calcPr, it is written without one, and the file's calcId is not
                            // used.
                            int calcStartIndex1 = workbookStr.IndexOf("<calcPr calcId=\"");
                            if (calcStartIndex1 > 0)
                            {
                                int calcEndindex1 = workbookStr.IndexOf("\"/>", calcStartIndex1);
                                // Remove and Insert at the same offset swap the caller's value
                                // span for the file's value. Example: with the caller's marker at
                                // 300, the characters from 316 up to its `"/>` are removed, and
                                // the file's value is inserted at 316.
                                workbookStr = workbookStr.Remove(calcStartIndex1 + 16, calcEndindex1 - calcStartIndex1 - 16);
                                workbookStr = workbookStr.Insert(calcStartIndex1 + 16, calcValue);
                            }
                        }

                        // The inner XML of `<sheets>` (8 characters) is taken from the file and
                        // put in place of the caller's. This way the sheet entries and their r:id
                        // values keep pointing at the worksheet relationships the package already
                        // holds. Only a bare `<sheets>` tag matches; a tag with attributes counts
                        // as absent.
                        int sheetsStartIndex = WorkbookText.IndexOf("<sheets>");
                        if (sheetsStartIndex > 0)
                        {
                            // Without a closing `</sheets>`, sheetsEndIndex is -1. Substring then
                            // gets a negative length and throws, which ends in the outer catch.
                            int sheetsEndIndex = WorkbookText.IndexOf("</sheets>", sheetsStartIndex);
                            string sheetsValue = WorkbookText.Substring(sheetsStartIndex + 8, sheetsEndIndex - sheetsStartIndex - 8);
                            // If the caller's XML has no `<sheets>`, IndexOf returns -1. The next
                            // IndexOf call, with that negative start index, then throws
                            // ArgumentOutOfRangeException, which reaches the outer catch.
                            int sheetsStartIndex1 = workbookStr.IndexOf("<sheets>");
                            int sheetsEndIndex1 = workbookStr.IndexOf("</sheets>", sheetsStartIndex1);
                            workbookStr = workbookStr.Remove(sheetsStartIndex1 + 8, sheetsEndIndex1 - sheetsStartIndex1 - 8);
                            workbookStr = workbookStr.Insert(sheetsStartIndex1 + 8, sheetsValue);
                        }
                        // FileMode.Create truncates the part before writing. The caller's text,
                        // with the carried-over values, therefore replaces the whole workbook XML.
                        // StreamWriter writes it as UTF-8.
                        using (Stream stream = wbp.GetStream(FileMode.Create, FileAccess.Write))
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            writer.Write(workbookStr);
                        }
                    }
                    else if (ExternalLinkArraySize > 0) ///Bug fix id:ERS-UCEBPS-11386 adding referances externallinks tag after sheets tag starts
                    {
                        String WorkbookText = "";
                        using (Stream stream = wbp.GetStream())
                        {
                            using (StreamReader streamReader = new StreamReader(stream))
                            {
                                WorkbookText = streamReader.ReadToEnd();
                            }
                        }
                        // Builds one externalReference per link from its Rid. Example: Rids rId5
                        // and rId6 give `<externalReferences><externalReference
                        // r:id="rId5"/><externalReference r:id="rId6"/></externalReferences>`. The
                        // r: prefix has to be declared on the workbook root for this to be valid
                        // XML.
                        var insertString = "";
                        var startTag = "<externalReference r:id=\"";
                        for (int i = 0; i < ExternalLinkArraySize; i++)
                        {
                            ExternalLinkInfo externalLink = ExternalLinkInfoArray[i];
                            // The same Rid serves as this tag's id and as the part id in the loop
                            // after this block, so the reference and the part meet through it.
                            var linkRid = externalLink.Rid;
                            insertString += startTag + linkRid + "\"/>";
                        }
                        startTag = "<externalReferences>" + insertString + "</externalReferences>";
                        // LastIndexOf finds the closing `</sheets>` (9 characters), and the list
                        // goes directly after it. If it is not found, nothing is written and the
                        // workbook text stays as read. The external parts below are still added in
                        // that case.
                        int lastSheetsIndex = WorkbookText.LastIndexOf("</sheets>");
                        if (lastSheetsIndex > 0)
                        {
                            WorkbookText = WorkbookText.Insert(lastSheetsIndex + 9, startTag);
                            using (StreamWriter writer = new StreamWriter(wbp.GetStream(FileMode.Create)))
                                writer.Write(WorkbookText);
                        }
                    }
                    
                    // Adds one external workbook part per link. Each is added under the same Rid
                    // that the externalReference tag uses, so the workbook XML and the part are
                    // joined by that id.
                    for (int i = 0; i < ExternalLinkArraySize; i++)
                    {
                        ExternalLinkInfo externalLink = ExternalLinkInfoArray[i];
                        var linkRid = externalLink.Rid;
                        // linkTag holds the complete XML for the new part, not a fragment. It is
                        // written verbatim as the part's whole content.
                        var linkTag = externalLink.ExternalXmlTag;
                        var fileRid = externalLink.fileRid;
                        var fileName = externalLink.file;

                        // AddNewPart throws if linkRid is already used by another relationship of
                        // the workbook part. That includes ids found in the existing file.
                        var externalWorkbookPart = wbp.AddNewPart<ExternalWorkbookPart>(linkRid);
                        using (StreamWriter writer = new StreamWriter(externalWorkbookPart.GetStream()))
                            writer.Write(linkTag);

                        // The linked file is stored as an external link path relationship under
                        // fileRid, which the prepared externalLink XML must reference. The file name
                        // must be an absolute URI; a relative path makes the Uri constructor throw.
                        externalWorkbookPart.AddExternalRelationship(@"http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLinkPath", new Uri(fileName, UriKind.Absolute), fileRid);
                    }
                    // The first access to wbp.Workbook loads the DOM, which now parses the text
                    // written above. The sheet is picked by an exact, case-sensitive name match,
                    // and the first match wins.
                    var sheets = wbp.Workbook.GetFirstChild<Spreadsheet.Sheets>();
                    var sheet = sheets.Elements<Spreadsheet.Sheet>().FirstOrDefault(s => (s.Name == FinalSheetName));
                    // When no sheet has that name, sheet is null. Reading sheet.Id then throws
                    // NullReferenceException, and the outer catch restores the file. The sheet's
                    // relationship id leads to its worksheet part.
                    var worksheetPart = (WorksheetPart)(wbp.GetPartById(sheet.Id));

                    // When comments are present, the sheet's `<legacyDrawing>` element is cut from
                    // the raw sheet XML. A worksheet may hold only one, and the VML step below
                    // adds its own. This must happen before worksheetPart.Worksheet is first read:
                    // once the DOM is loaded, the Save at the end would write the DOM back over
                    // this text edit.
                    if (commentSize > 0) ///modified to add comment vml pic for remove  <legacyDrawing> tag
                    {
                        String SheetText = "";
                        using (Stream stream = worksheetPart.GetStream())
                        {
                            using (StreamReader streamReader = new StreamReader(stream))
                            {
                                SheetText = streamReader.ReadToEnd();
                            }
                        }
                        // The element is taken to end at the first `/>` after its start. Example:
                        // `<legacyDrawing r:id="rId3"/>` starting at 1200 has its `/>` at 1226, so
                        // 1226 - 1200 + 2 = 28 characters are removed, which is the whole element.
                        // The VML part it pointed to, and its relationship, stay in the package.
                        int legacyDrawingStIndex = SheetText.IndexOf("<legacyDrawing");
                        if (legacyDrawingStIndex > 0)
                        {
                            int legacyDrawingEndIndex = SheetText.IndexOf("/>", legacyDrawingStIndex);
                            SheetText = SheetText.Remove(legacyDrawingStIndex, legacyDrawingEndIndex - legacyDrawingStIndex + 2);
                            using (StreamWriter writer = new StreamWriter(worksheetPart.GetStream(FileMode.Create)))
                            {
                                writer.Write(SheetText);
                            }
                        }
                    }
                    // id starts as the drawings relationship id. The image loops below reuse it
                    // for image ids, so it holds drawingRid only until the drawing element takes
                    // its value.
                    var id = drawingRid;
                    // If anything in this block throws, the catch below redoes the work against
                    // the sheet's existing drawings part. Parts added before the throw are not
                    // removed and stay in the package.
                    try
                    {
                        // This throws when the worksheet already has a relationship with this id.
                        // Control then goes to the fallback before any other part of this block
                        // has been added.
                        var drawingsPart = worksheetPart.AddNewPart<DrawingsPart>(id);
                        var drawTagcontent = drawingtags;
                        // The caller's drawing XML is written as is. Its chart, image, diagram and
                        // hyperlink references have to name the ids that are added to this part
                        // below.
                        using (StreamWriter writer = new StreamWriter(drawingsPart.GetStream()))
                            writer.Write(drawTagcontent);

                        // The `<drawing>` element goes where the schema puts it, before any
                        // tableParts or extLst the sheet already has.
                        var drawing = new Drawing();
                        // The Id has to be the relationship id of the drawings part just added.
                        // That id is what ties the sheet to its drawing.
                        drawing.Id = id;
                        worksheetPart.Worksheet.AddChild(drawing);

                        // Hyperlinks are added as external relationships of the drawings part,
                        // under the caller's Rid. UriKind.RelativeOrAbsolute accepts both relative
                        // and absolute targets. A string that is not a valid URI of either kind
                        // throws UriFormatException.
                        for (int j = 0; j < vecDrawingHyperlinkInfoLen; j++)
                        {
                            vecDrawingHyperlinkInfo drawingHyperlinks = vecDrawingHyperlinkInfoArray[j];
                            string drawingHyperlink = drawingHyperlinks.hyperlink;
                            string drawingHyperlinkRid = drawingHyperlinks.Rid;
                            var uri = new Uri(drawingHyperlink, UriKind.RelativeOrAbsolute);
                            drawingsPart.AddHyperlinkRelationship(uri, true, drawingHyperlinkRid);
                        }

                        // Each chart becomes a chart part under its chartId, with its XML written
                        // verbatim.
                        for (int j = 0; j < vecChartInfooLen; j++)
                        {
                            VecChartInfoo chartInfos = VecChartInfooArray[j];
                            string chartSheetTag = chartInfos.chartTag;
                            string chartId = chartInfos.chartId;

                            // A chartId that this drawings part already uses makes AddNewPart
                            // throw. Control then goes to the fallback, and any charts added
                            // before it stay in place.
                            ChartPart chartpart = drawingsPart.AddNewPart<ChartPart>(chartId);
                            using (StreamWriter writer = new StreamWriter(chartpart.GetStream()))
                                writer.Write(chartSheetTag);

                            string colorId = chartInfos.colorId;
                            string colortag = chartInfos.colortag;
                            // The colour part is added only when both its id and its XML are
                            // non-empty. A null value throws NullReferenceException on Length
                            // instead of being skipped.
                            if (colorId.Length != 0 && colortag.Length != 0)
                            {
                                var charColortpart = chartpart.AddNewPart<ChartColorStylePart>(colorId);
                                using (StreamWriter writer = new StreamWriter(charColortpart.GetStream()))
                                    writer.Write(colortag);
                            }
                            string styletag = chartInfos.styletag;
                            string styleId = chartInfos.styleId;
                            // The style part follows the same rule: both the id and the XML must
                            // be non-empty.
                            if (styletag.Length != 0 && styleId.Length != 0)
                            {
                                var chartStypart = chartpart.AddNewPart<ChartStylePart>(styleId);
                                using (StreamWriter writer = new StreamWriter(chartStypart.GetStream()))
                                    writer.Write(styletag);
                            }

                            // Images are joined to charts by chart name. The whole image list is
                            // scanned for every chart, so an image whose chartName matches no
                            // chart is never added. An image that matches two charts is added to
                            // both, under the same imgRid.
                            var chartName = chartInfos.chartName;
                            for (int k = 0; k < lenchartImg; k++)
                            {
                                chartImg chartimage = VecchartImgArray[k];
                                string img = chartimage.img;
                                // id is overwritten before the name check. After this loop it
                                // therefore holds the last image rid examined, matching or not.
                                id = chartimage.imgRid;
                                string type = chartimage.type;
                                var chName = chartimage.chartName;
                                if (chartName == chName)
                                {
                                    // The type is matched case-sensitively and only against the
                                    // spellings listed here. Anything else, such as `PNG` or
                                    // `EMF`, adds nothing and raises no error.
                                    if (type == "png")
                                    {
                                        ImagePart imagepart = chartpart.AddImagePart(ImagePartType.Png, id);
                                        // FeedData copies the file's bytes into the image part. A
                                        // missing image file throws FileNotFoundException, which
                                        // sends control to the fallback.
                                        using (FileStream data = new FileStream(img, FileMode.Open, FileAccess.Read))
                                            imagepart.FeedData(data);
                                    }
                                    else if (type == "jpg" || type == "jpeg" || type == "jfif")
                                    {
                                        // jpg, jpeg and jfif are all stored as JPEG.
                                        ImagePart imagepart = chartpart.AddImagePart(ImagePartType.Jpeg, id);
                                        using (FileStream data = new FileStream(img, FileMode.Open, FileAccess.Read))
                                            imagepart.FeedData(data);
                                    }
                                    else if (type == "bmp")
                                    {
                                        ImagePart imagepart = chartpart.AddImagePart(ImagePartType.Bmp, id);
                                        using (FileStream data = new FileStream(img, FileMode.Open, FileAccess.Read))
                                            imagepart.FeedData(data);
                                    }
                                    else if (type == "gif")
                                    {
                                        ImagePart imagepart = chartpart.AddImagePart(ImagePartType.Gif, id);
                                        using (FileStream data = new FileStream(img, FileMode.Open, FileAccess.Read))
                                            imagepart.FeedData(data);
                                    }
                                    else if (type == "emf" || type == "WMF" || type == "wmf")
                                    {
                                        // Only lower-case `emf` maps to Emf. `WMF` and `wmf` both
                                        // map to Wmf.
                                        ImagePart imagepart = chartpart.AddImagePart(type == "emf" ? ImagePartType.Emf : ImagePartType.Wmf, id);
                                        using (FileStream data = new FileStream(img, FileMode.Open, FileAccess.Read))
                                            imagepart.FeedData(data);
                                    }
                                    else if (type == "tiff" || type == "Tiff")
                                    {
                                        ImagePart imagepart = chartpart.AddImagePart(ImagePartType.Tiff, id);
                                        using (FileStream data = new FileStream(img, FileMode.Open, FileAccess.Read))
                                            imagepart.FeedData(data);
                                    }
                                    else if (type == "icon" || type == "Icon")
                                    {
                                        ImagePart imagepart = chartpart.AddImagePart(ImagePartType.Icon, id);
                                        using (FileStream data = new FileStream(img, FileMode.Open, FileAccess.Read))
                                            imagepart.FeedData(data);
                                    }
                                    else if (type == "pcx" || type == "Pcx")
                                    {
                                        ImagePart imagepart = chartpart.AddImagePart(ImagePartType.Pcx, id);
                                        using (FileStream data = new FileStream(img, FileMode.Open, FileAccess.Read))
                                            imagepart.FeedData(data);
                                    }
                                }
                            }
                        }

                        // Each diagram data part is added under the drawings part, with its XML
                        // written verbatim. It then gets the images whose file field equals its
                        // currentDataXmlFile, so one image list can serve several diagrams.
                        for (int l = 0; l < vecDataXmlInfoLen; l++)
                        {
                            VecDataXmlInfoo dataXmls = VecDataXmlInfoArray[l];
                            var dataxmlTag = dataXmls.dataxmltag;
                            var dataxmlPartId = dataXmls.dataxmlRid;
                            var dataxmlPart = drawingsPart.AddNewPart<DiagramDataPart>(dataxmlPartId);
                            using (StreamWriter writer = new StreamWriter(dataxmlPart.GetStream()))
                                writer.Write(dataxmlTag);

                            for (int i = 0; i < vecDataImgLen; i++)
                            {
                                vecDataXmlRelsImageInfo dataxmlrelsImageInfo = vecDataXmlRelsImageIfoArray[i];
                                // This is an exact string comparison. A path written with
                                // different case or spelling leaves the image out without any
                                // error.
                                if (dataXmls.currentDataXmlFile == dataxmlrelsImageInfo.file)
                                {
                                    var image = dataxmlrelsImageInfo.image;
                                    // id is reused here in the same way as in the chart-image
                                    // loop.
                                    id = dataxmlrelsImageInfo.imageRid;
                                    var type = dataxmlrelsImageInfo.type;

                                    if (type == "png")
                                    {
                                        var image_Part = dataxmlPart.AddImagePart(ImagePartType.Png, id);
                                        using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                            image_Part.FeedData(data);
                                    }
                                    else if (type == "jpg" || type == "jpeg" || type == "jfif")
                                    {
                                        var image_Part = dataxmlPart.AddImagePart(ImagePartType.Jpeg, id);
                                        using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                            image_Part.FeedData(data);
                                    }
                                    else if (type == "bmp")
                                    {
                                        var image_Part = dataxmlPart.AddImagePart(ImagePartType.Bmp, id);
                                        using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                            image_Part.FeedData(data);
                                    }
                                    else if (type == "emf" || type == "WMF" || type == "wmf")
                                    {
                                        var image_Part = dataxmlPart.AddImagePart(type == "emf" ? ImagePartType.Emf : ImagePartType.Wmf, id);
                                        using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                            image_Part.FeedData(data);
                                    }
                                    else if (type == "gif")
                                    {
                                        var image_Part = dataxmlPart.AddImagePart(ImagePartType.Gif, id);
                                        using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                            image_Part.FeedData(data);
                                    }
                                    else if (type == "tiff" || type == "Tiff")
                                    {
                                        var image_Part = dataxmlPart.AddImagePart(ImagePartType.Tiff, id);
                                        using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                            image_Part.FeedData(data);
                                    }
                                    else if (type == "icon" || type == "Icon")
                                    {
                                        var image_Part = dataxmlPart.AddImagePart(ImagePartType.Icon, id);
                                        using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                            image_Part.FeedData(data);
                                    }
                                    else if (type == "pcx" || type == "Pcx")
                                    {
                                        var image_Part = dataxmlPart.AddImagePart(ImagePartType.Pcx, id);
                                        using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                            image_Part.FeedData(data);
                                    }
                                }
                            }
                        }

                        // Simple pictures are added directly under the drawings part, using the
                        // same type table as chart images. Type strings not listed are skipped.
                        for (int i = 0; i < vecSimImageLen; i++)
                        {
                            vecSimpleImageInfo simpleImageInfo = vecSimpleImageInfoArray[i];
                            var image = simpleImageInfo.image;
                            id = simpleImageInfo.imageRid;
                            var type = simpleImageInfo.imageType;
                            if (type == "jpg" || type == "jpeg" || type == "jfif")
                            {
                                var image_Part = drawingsPart.AddImagePart(ImagePartType.Jpeg, id);
                                using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                    image_Part.FeedData(data);
                            }
                            else if (type == "png")
                            {
                                var image_Part = drawingsPart.AddImagePart(ImagePartType.Png, id);
                                using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                    image_Part.FeedData(data);
                            }
                            else if (type == "bmp")
                            {
                                var image_Part = drawingsPart.AddImagePart(ImagePartType.Bmp, id);
                                using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                    image_Part.FeedData(data);
                            }
                            else if (type == "emf" || type == "WMF" || type == "wmf")
                            {
                                var image_Part = drawingsPart.AddImagePart(type == "emf" ? ImagePartType.Emf : ImagePartType.Wmf, id);
                                using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                    image_Part.FeedData(data);
                            }
                            else if (type == "gif")
                            {
                                var image_Part = drawingsPart.AddImagePart(ImagePartType.Gif, id);
                                using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                    image_Part.FeedData(data);
                            }
                            else if (type == "tiff" || type == "Tiff")
                            {
                                var image_Part = drawingsPart.AddImagePart(ImagePartType.Tiff, id);
                                using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                    image_Part.FeedData(data);
                            }
                            else if (type == "icon" || type == "Icon")
                            {
                                var image_Part = drawingsPart.AddImagePart(ImagePartType.Icon, id);
                                using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                    image_Part.FeedData(data);
                            }
                            else if (type == "pcx" || type == "Pcx")
                            {
                                var image_Part = drawingsPart.AddImagePart(ImagePartType.Pcx, id);
                                using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                    image_Part.FeedData(data);
                            }
                        }

                        // Each VML entry becomes a worksheet VML part under its Rid, plus a
                        // `<legacyDrawing>` element that points at it. This is the element the
                        // comment step above made room for.
                        for (int j = 0; j < vmlDrawXmlTagArraySize; j++)
                        {
                            vecVmlDrawingXmlTagInfo vmlDrawingXmlInfo = vecVmlDrawingXmlTagInfoArray[j];
                            var vmlDrawingXmlTag = vmlDrawingXmlInfo.vmlDrawingXmlTag;
                            var vmlDrawingXmlPartId = vmlDrawingXmlInfo.Rid;
                            var currentXml = vmlDrawingXmlInfo.CurrentXml;

                            // VML parts belong to the worksheet, not to the drawings part. Their
                            // ids therefore share the worksheet's relationship id space with
                            // drawingRid, the OLE ids and the form-control ids.
                            var vmlDrawing = worksheetPart.AddNewPart<VmlDrawingPart>(vmlDrawingXmlPartId); ///modified to add comment vml pic
                            using (StreamWriter writer = new StreamWriter(vmlDrawing.GetStream()))
                                writer.Write(vmlDrawingXmlTag);
                            var legacyDrawing = new Spreadsheet.LegacyDrawing();
                            // The element's Id is the VML part's Rid, which is how the sheet finds
                            // the VML.
                            legacyDrawing.Id = vmlDrawingXmlPartId;
                            worksheetPart.Worksheet.AddChild(legacyDrawing);

                            // The image list is not filtered by part. Every listed image is added
                            // to each VML part made in this loop.
                            for (int i = 0; i < vmlDrawXmlRelsImageArraySize; i++)
                            {
                                vecVmlDrawingXmlRelsImgInfo vmlDrawingXmlImageInfo = vmlDrawingXmlRelsImageInfoArray[i];
                                var image = vmlDrawingXmlImageInfo.image;
                                var type = vmlDrawingXmlImageInfo.imageType;
                                var image_rid = vmlDrawingXmlImageInfo.imageRid;
                                if (type == "jpg" || type == "jpeg" || type == "jfif")
                                {
                                    var image_Part = vmlDrawing.AddImagePart(ImagePartType.Jpeg, image_rid);
                                    using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                        image_Part.FeedData(data);
                                }
                                else if (type == "png")
                                {
                                    var image_Part = vmlDrawing.AddImagePart(ImagePartType.Png, image_rid);
                                    using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                        image_Part.FeedData(data);
                                }
                                else if (type == "emf" || type == "WMF" || type == "wmf")
                                {
                                    var image_Part = vmlDrawing.AddImagePart(type == "emf" ? ImagePartType.Emf : ImagePartType.Wmf, image_rid);
                                    using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                        image_Part.FeedData(data);
                                }
                                else if (type == "gif")
                                {
                                    var image_Part = vmlDrawing.AddImagePart(ImagePartType.Gif, image_rid);
                                    using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                        image_Part.FeedData(data);
                                }
                                else if (type == "bmp")
                                {
                                    var image_Part = vmlDrawing.AddImagePart(ImagePartType.Bmp, image_rid);
                                    using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                        image_Part.FeedData(data);
                                }
                                else if (type == "tiff" || type == "Tiff")
                                {
                                    var image_Part = vmlDrawing.AddImagePart(ImagePartType.Tiff, image_rid);
                                    using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                        image_Part.FeedData(data);
                                }
                                else if (type == "icon" || type == "Icon")
                                {
                                    var image_Part = vmlDrawing.AddImagePart(ImagePartType.Icon, image_rid);
                                    using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                        image_Part.FeedData(data);
                                }
                                else if (type == "pcx" || type == "Pcx")
                                {
                                    var image_Part = vmlDrawing.AddImagePart(ImagePartType.Pcx, image_rid);
                                    using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                        image_Part.FeedData(data);
                                }
                            }
                        }


                        // The prepared OLE XML becomes the inner content of a new `<oleObjects>`
                        // element, placed where the schema puts it.
                        var oleElement = sheetOleTag;
                        // An empty sheetOleTag adds no `<oleObjects>` element. The OLE parts in
                        // the next loop are still added.
                        if (oleElement.Length != 0)
                        {
                            var oleObjects = new Spreadsheet.OleObjects();
                            // Setting InnerXml parses the string as child elements. It has to be
                            // well-formed XML, or the assignment throws.
                            oleObjects.InnerXml = oleElement;
                            worksheetPart.Worksheet.AddChild(oleObjects);
                        }

                        // For each OLE object, the preview image and the embedded file are added
                        // as separate worksheet parts under their own ids. Each of the two is
                        // skipped when its id is empty.
                        for (int j = 0; j < OLEObjectInfoSize; j++)
                        {
                            vecOLEObjectInfo oleInfo = vecOLEObjectInfoArray[j];
                            var image = oleInfo.image;
                            var image_rid = oleInfo.ImageOrIconId;
                            var fileName = oleInfo.file;
                            var file_rid = oleInfo.FileOrLinkingObjectId;
                            var type = oleInfo.imageType;
                            var isItsADotBinFile = oleInfo.isItsADotBinFile;
                            var extension = oleInfo.fileExt;
                            if (image_rid.Length != 0)
                            {
                                // The preview is always stored as EMF, whatever imageType says.
                                // The image path must point at a readable file.
                                var image_Part = worksheetPart.AddImagePart(ImagePartType.Emf, image_rid);
                                using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                    image_Part.FeedData(data);
                            }

                            // The embedded file's content type is chosen in this order: the .bin
                            // flag first, then the extension. ppt and doc become embedded object
                            // parts. pptm, sldm, pptx, sldx, docx and docm become embedded package
                            // parts. Any other extension, including an empty one, is stored with
                            // the spreadsheet content type.
                            if (file_rid.Length != 0)
                            {
                                ////Content type map -reference "http://download.microsoft.com/download/2/4/8/248086B2-1B08-4DC0-8BCE-CCAD58E6AE9D/%5bMS-OI29500%5d.pdf"
                                if (isItsADotBinFile)
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedObjectPart>("application/vnd.openxmlformats-officedocument.oleObject", file_rid);
                                    using (Stream dataStream = embededOleObjPart.GetStream())
                                    {
                                        // The .bin file is read in full with ReadAllBytes and
                                        // written through GetStream. The other branches copy
                                        // through FeedData instead.
                                        byte[] bytes = File.ReadAllBytes(fileName);
                                        dataStream.Write(bytes, 0, bytes.Length);
                                    }
                                }
                                else if (extension == "ppt")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedObjectPart>("application/vnd.ms-powerpoint", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "pptm" || extension == "sldm")
                                {
                                    // pptm and sldm share one macro-enabled PowerPoint content
                                    // type, just as pptx and sldx share the presentation type.
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedPackagePart>("application/vnd.ms-powerpoint.presentation.macroEnabled.main+xml", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "pptx" || extension == "sldx")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedPackagePart>("application/vnd.openxmlformats-officedocument.presentationml.presentation", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "doc")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedObjectPart>("application/msword", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "docx")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedPackagePart>("application/vnd.openxmlformats-officedocument.wordprocessingml.document", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "docm")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedPackagePart>("application/vnd.openxmlformats-officedocument.wordprocessingml.document.macroEnabled.main+xml", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "doc")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedObjectPart>("application/msword", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "docx")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedPackagePart>("application/vnd.openxmlformats-officedocument.wordprocessingml.document", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "docm")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedPackagePart>("application/vnd.openxmlformats-officedocument.wordprocessingml.document.macroEnabled.main+xml", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedPackagePart>("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", file_rid);
                                    using (Stream dataStream = embededOleObjPart.GetStream())
                                    {
                                        byte[] bytes = File.ReadAllBytes(fileName);
                                        dataStream.Write(bytes, 0, bytes.Length);
                                    }
                                }
                            }
                        }

                        // The form-control XML is wrapped in an `AlternateContent` element and
                        // inserted before the first tableParts or extLst child. When the sheet has
                        // neither, FirstOrDefault returns null, and InsertBefore then appends the
                        // element at the end.
                        var formcontrol = formcontroltag;
                        if (formcontrol.Length != 0)
                        {
                            var alternatecontentobject = new AlternateContent();
                            alternatecontentobject.InnerXml = formcontrol;
                            worksheetPart.Worksheet.InsertBefore(alternatecontentobject, worksheetPart.Worksheet.Elements().FirstOrDefault(e => e is Spreadsheet.TableParts || e is Spreadsheet.WorksheetExtensionList));
                        }

                        // Each form control gets a control-properties part under its Rid, with its
                        // XML written verbatim. These ids must match the ones used in the
                        // AlternateContent XML.
                        for (int k = 0; k < vecFormControlTagSize; k++)
                        {
                            vecFormControlTag formcontrolTag = vecFormControlTagArray[k];
                            var tags = formcontrolTag.formcontroltags;
                            var ctrlPropId = formcontrolTag.Rid;

                            // Control-properties parts also share the worksheet's relationship id
                            // space, so a Rid already taken there throws.
                            var formControlPart = worksheetPart.AddNewPart<ControlPropertiesPart>(ctrlPropId);
                            using (StreamWriter writer = new StreamWriter(formControlPart.GetStream()))
                                writer.Write(tags);
                        }
                    }
                    catch (Exception)
                    {
                        // The first drawings part among the worksheet's parts is used. If there is
                        // none, dp stays null, and GetStream throws NullReferenceException, which
                        // reaches the outer catch.
                        var dp = worksheetPart.DrawingsPart;
                        foreach (var p in worksheetPart.Parts)
                        {
                            if (p.OpenXmlPart is DrawingsPart)
                            {
                                dp = (DrawingsPart)(p.OpenXmlPart);
                                break;
                            }
                        }

                        var drawTagcontent = drawingtags;
                        // FileMode.Create replaces the existing drawing XML completely with the
                        // caller's. No new `<drawing>` element is added on this path.
                        using (StreamWriter writer = new StreamWriter(dp.GetStream(FileMode.Create, FileAccess.Write)))
                            writer.Write(drawTagcontent);

                        // As on the main path, colour and style parts are added only when both the
                        // id and the XML are non-empty; chart images are not added.
                        for (int j = 0; j < vecChartInfooLen; j++)
                        {
                            VecChartInfoo chartInfos = VecChartInfooArray[j];
                            string chartSheetTag = chartInfos.chartTag;
                            string chartId = chartInfos.chartId;
                            // Chart parts go under the existing drawing part. A chartId that this
                            // part already uses throws, and the file is restored.
                            ChartPart chartpart = dp.AddNewPart<ChartPart>(chartId);
                            using (StreamWriter writer = new StreamWriter(chartpart.GetStream()))
                                writer.Write(chartSheetTag);
                            string colorId = chartInfos.colorId;
                            string colortag = chartInfos.colortag;
                            if (colorId.Length != 0 && colortag.Length != 0)
                            {
                                var charColortpart = chartpart.AddNewPart<ChartColorStylePart>(colorId);
                                using (StreamWriter writer = new StreamWriter(charColortpart.GetStream()))
                                    writer.Write(colortag);
                            }

                            string styletag = chartInfos.styletag;
                            string styleId = chartInfos.styleId;
                            if (styletag.Length != 0 && styleId.Length != 0)
                            {
                                var chartStypart = chartpart.AddNewPart<ChartStylePart>(styleId);
                                using (StreamWriter writer = new StreamWriter(chartStypart.GetStream()))
                                    writer.Write(styletag);
                            }
                        }

                        for (int l = 0; l < vecDataXmlInfoLen; l++)
                        {
                            VecDataXmlInfoo dataXmls = VecDataXmlInfoArray[l];
                            var dataxmlTag = dataXmls.dataxmltag;
                            var dataxmlPartId = dataXmls.dataxmlRid;
                            // The entry's dataxmlRid must still be free in the existing drawing
                            // part; otherwise AddNewPart throws and the outer catch restores the
                            // file.
                            var dataxmlPart = dp.AddNewPart<DiagramDataPart>(dataxmlPartId);
                            using (StreamWriter writer = new StreamWriter(dataxmlPart.GetStream()))
                                writer.Write(dataxmlTag);

                            for (int i = 0; i < vecDataImgLen; i++)
                            {
                                vecDataXmlRelsImageInfo dataxmlrelsImageInfo = vecDataXmlRelsImageIfoArray[i];
                                if (dataXmls.currentDataXmlFile == dataxmlrelsImageInfo.file)
                                {
                                    var image = dataxmlrelsImageInfo.image;
                                    id = dataxmlrelsImageInfo.imageRid;
                                    var type = dataxmlrelsImageInfo.type;
                                    // On this path, diagram data images are limited to `png` and
                                    // `jpg`. Other types, including `jpeg`, add nothing.
                                    if (type == "png")
                                    {
                                        var image_Part = dataxmlPart.AddImagePart(ImagePartType.Png, id);
                                        using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                            image_Part.FeedData(data);
                                    }
                                    else if (type == "jpg")
                                    {
                                        var image_Part = dataxmlPart.AddImagePart(ImagePartType.Jpeg, id);
                                        using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                            image_Part.FeedData(data);
                                    }
                                }
                            }
                        }

                        for (int i = 0; i < vecSimImageLen; i++)
                        {
                            vecSimpleImageInfo simpleImageInfo = vecSimpleImageInfoArray[i];
                            var image = simpleImageInfo.image;
                            id = simpleImageInfo.imageRid;
                            var type = simpleImageInfo.imageType;
                            // On this path, simple images accept only `jpg`, `png`, `emf` and
                            // `bmp`. Any other type is skipped.
                            if (type == "jpg")
                            {
                                var image_Part = dp.AddImagePart(ImagePartType.Jpeg, id);
                                using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                    image_Part.FeedData(data);
                            }
                            else if (type == "png")
                            {
                                var image_Part = dp.AddImagePart(ImagePartType.Png, id);
                                using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                    image_Part.FeedData(data);
                            }
                            else if (type == "emf")
                            {
                                var image_Part = dp.AddImagePart(ImagePartType.Emf, id);
                                using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                    image_Part.FeedData(data);
                            }
                            else if (type == "bmp")
                            {
                                var image_Part = dp.AddImagePart(ImagePartType.Bmp, id);
                                using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                    image_Part.FeedData(data);
                            }
                        }

                        // Each VML entry reuses the worksheet's first VML part if one exists;
                        // otherwise it creates one under the entry's Rid. With several entries and
                        // an existing part, each entry overwrites that same part, so the last
                        // entry's XML is what remains.
                        for (int j = 0; j < vmlDrawXmlTagArraySize; j++)
                        {
                            vecVmlDrawingXmlTagInfo vmlDrawingXmlInfo = vecVmlDrawingXmlTagInfoArray[j];
                            var vmlDrawingXmlTag = vmlDrawingXmlInfo.vmlDrawingXmlTag;
                            var vmlDrawingXmlPartId = vmlDrawingXmlInfo.Rid;
                            var currentXml = vmlDrawingXmlInfo.CurrentXml;
                            try
                            {
                                // legacyDrawingflag ends as 0 or 1, because the search stops at
                                // the first VML part.
                                int legacyDrawingflag = 0;
                                VmlDrawingPart vmlDrawingPart = null;
                                foreach (var p in worksheetPart.Parts)
                                {
                                    if (p.OpenXmlPart is VmlDrawingPart)
                                    {
                                        vmlDrawingPart = (VmlDrawingPart)(p.OpenXmlPart);
                                        legacyDrawingflag++;
                                        break;
                                    }
                                }

                                // The reused part keeps its own relationship id, and the entry's
                                // Rid is not used on this branch.
                                if (legacyDrawingflag != 0)
                                {
                                    var vmlDrawTagcontent = vmlDrawingXmlTag;
                                    // This is a truncating write: the part's previous VML content
                                    // is replaced in full by the caller's.
                                    using (StreamWriter writer = new StreamWriter(vmlDrawingPart.GetStream(FileMode.Create, FileAccess.Write)))
                                        writer.Write(vmlDrawTagcontent);
                                    // A legacyDrawing removed above for the comments is put back,
                                    // pointing at this part.
                                    if (worksheetPart.Worksheet.GetFirstChild<Spreadsheet.LegacyDrawing>() == null)
                                        worksheetPart.Worksheet.AddChild(new Spreadsheet.LegacyDrawing() { Id = worksheetPart.GetIdOfPart(vmlDrawingPart) });

                                    for (int i = 0; i < vmlDrawXmlRelsImageArraySize; i++)
                                    {
                                        vecVmlDrawingXmlRelsImgInfo vmlDrawingXmlImageInfo = vmlDrawingXmlRelsImageInfoArray[i];
                                        var image = vmlDrawingXmlImageInfo.image;
                                        var type = vmlDrawingXmlImageInfo.imageType;
                                        var image_rid = vmlDrawingXmlImageInfo.imageRid;
                                        // On this path, VML images accept only `jpg`, `png` and
                                        // `emf`. Each is added under its listed rid, which throws
                                        // if the reused part already has that id.
                                        if (type == "jpg")
                                        {
                                            var image_Part = vmlDrawingPart.AddImagePart(ImagePartType.Jpeg, image_rid);
                                            using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                                image_Part.FeedData(data);
                                        }
                                        else if (type == "png")
                                        {
                                            var image_Part = vmlDrawingPart.AddImagePart(ImagePartType.Png, image_rid);
                                            using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                                image_Part.FeedData(data);
                                        }
                                        else if (type == "emf")
                                        {
                                            var image_Part = vmlDrawingPart.AddImagePart(ImagePartType.Emf, image_rid);
                                            using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                                image_Part.FeedData(data);
                                        }
                                    }
                                }

                                // With no VML part present, this branch does what the main path
                                // does: a new part, a new `<legacyDrawing>` and its images.
                                if (legacyDrawingflag == 0)
                                {
                                    var vmlDrawing = worksheetPart.AddNewPart<VmlDrawingPart>(vmlDrawingXmlPartId);
                                    using (StreamWriter writer = new StreamWriter(vmlDrawing.GetStream()))
                                        writer.Write(vmlDrawingXmlTag);
                                    var legacyDrawing = new Spreadsheet.LegacyDrawing();
                                    legacyDrawing.Id = vmlDrawingXmlPartId;
                                    worksheetPart.Worksheet.AddChild(legacyDrawing);

                                    for (int i = 0; i < vmlDrawXmlRelsImageArraySize; i++)
                                    {
                                        vecVmlDrawingXmlRelsImgInfo vmlDrawingXmlImageInfo = vmlDrawingXmlRelsImageInfoArray[i];
                                        var image = vmlDrawingXmlImageInfo.image;
                                        var type = vmlDrawingXmlImageInfo.imageType;
                                        var image_rid = vmlDrawingXmlImageInfo.imageRid;
                                        if (type == "jpg")
                                        {
                                            var image_Part = vmlDrawing.AddImagePart(ImagePartType.Jpeg, image_rid);
                                            using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                                image_Part.FeedData(data);
                                        }
                                        else if (type == "png")
                                        {
                                            var image_Part = vmlDrawing.AddImagePart(ImagePartType.Png, image_rid);
                                            using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                                image_Part.FeedData(data);
                                        }
                                        else if (type == "emf")
                                        {
                                            var image_Part = vmlDrawing.AddImagePart(ImagePartType.Emf, image_rid);
                                            using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                                image_Part.FeedData(data);
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // The failure goes on to the outer catch.
                                throw;
                            }
                        }

                        // The OLE and form-control steps below repeat the main path unchanged,
                        // against the same worksheet.
                        var oleElement = sheetOleTag;
                        if (oleElement.Length != 0)
                        {
                            var oleObjects = new Spreadsheet.OleObjects();
                            oleObjects.InnerXml = oleElement;
                            worksheetPart.Worksheet.AddChild(oleObjects);
                        }

                        for (int j = 0; j < OLEObjectInfoSize; j++)
                        {
                            vecOLEObjectInfo oleInfo = vecOLEObjectInfoArray[j];
                            var image = oleInfo.image;
                            var image_rid = oleInfo.ImageOrIconId;
                            var fileName = oleInfo.file;
                            var file_rid = oleInfo.FileOrLinkingObjectId;
                            var type = oleInfo.imageType;
                            var isItsADotBinFile = oleInfo.isItsADotBinFile;
                            var extension = oleInfo.fileExt;
                            // Preview images are again always stored as EMF.
                            if (image_rid.Length != 0)
                            {
                                var image_Part = worksheetPart.AddImagePart(ImagePartType.Emf, image_rid);
                                using (FileStream data = new FileStream(image, FileMode.Open, FileAccess.Read))
                                    image_Part.FeedData(data);
                            }

                            // Content types follow the same order as on the main path: the .bin
                            // flag, then the extension, then the spreadsheet default.
                            if (file_rid.Length != 0)
                            {
                                if (isItsADotBinFile)
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedObjectPart>("application/vnd.openxmlformats-officedocument.oleObject", file_rid);
                                    using (Stream dataStream = embededOleObjPart.GetStream())
                                    {
                                        byte[] bytes = File.ReadAllBytes(fileName);
                                        dataStream.Write(bytes, 0, bytes.Length);
                                    }
                                }
                                else if (extension == "ppt")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedObjectPart>("application/vnd.ms-powerpoint", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "pptm" || extension == "sldm")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedPackagePart>("application/vnd.ms-powerpoint.presentation.macroEnabled.main+xml", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "pptx" || extension == "sldx")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedPackagePart>("application/vnd.openxmlformats-officedocument.presentationml.presentation", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "doc")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedObjectPart>("application/msword", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "docx")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedPackagePart>("application/vnd.openxmlformats-officedocument.wordprocessingml.document", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "docm")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedPackagePart>("application/vnd.openxmlformats-officedocument.wordprocessingml.document.macroEnabled.main+xml", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "doc")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedObjectPart>("application/msword", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "docx")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedPackagePart>("application/vnd.openxmlformats-officedocument.wordprocessingml.document", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else if (extension == "docm")
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedPackagePart>("application/vnd.openxmlformats-officedocument.wordprocessingml.document.macroEnabled.main+xml", file_rid);
                                    using (FileStream data = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                                    {
                                        embededOleObjPart.FeedData(data);
                                    }
                                }
                                else
                                {
                                    var embededOleObjPart = worksheetPart.AddNewPart<EmbeddedPackagePart>("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", file_rid);
                                    using (Stream dataStream = embededOleObjPart.GetStream())
                                    {
                                        byte[] bytes = File.ReadAllBytes(fileName);
                                        dataStream.Write(bytes, 0, bytes.Length);
                                    }
                                }
                            }
                        }

                        var formcontrol = formcontroltag;
                        // An empty formcontroltag adds no AlternateContent. When the sheet has no
                        // tableParts or extLst, the element is appended at the end.
                        if (formcontrol.Length != 0)
                        {
                            var alternatecontentobject = new AlternateContent();
                            alternatecontentobject.InnerXml = formcontrol;
                            worksheetPart.Worksheet.InsertBefore(alternatecontentobject, worksheetPart.Worksheet.Elements().FirstOrDefault(e => e is Spreadsheet.TableParts || e is Spreadsheet.WorksheetExtensionList));
                        }

                        for (int k = 0; k < vecFormControlTagSize; k++)
                        {
                            vecFormControlTag formcontrolTag = vecFormControlTagArray[k];
                            var tags = formcontrolTag.formcontroltags;
                            var ctrlPropId = formcontrolTag.Rid;

                            // Control-properties parts are added under each Rid, as on the main
                            // path.
                            var formControlPart = worksheetPart.AddNewPart<ControlPropertiesPart>(ctrlPropId);
                            using (StreamWriter writer = new StreamWriter(formControlPart.GetStream()))
                                writer.Write(tags);
                        }
                    }
                    // Saves the worksheet DOM, so the drawing, legacyDrawing, oleObjects and
                    // AlternateContent elements added in memory reach the part. It has to run
                    // after all DOM changes and before the package is disposed.
                    worksheetPart.Worksheet.Save();
                    // The workbook DOM was loaded from the text written above, so saving it writes
                    // that content back. The package itself is written out when the using block
                    // disposes it.
                    wbp.Workbook.Save();
                }
            }
            catch (Exception e)
            {
                // By the time this runs, the using block has already disposed the package. Its
                // file handle is released, so the original bytes can be written back over whatever
                // disposal saved.
                System.Console.WriteLine("Error: " + e.Message);
                File.WriteAllBytes(sourceFilePath, original);
                // `throw;` passes the same exception on, with its stack trace intact.
                throw;
            }
        }
    }
}
