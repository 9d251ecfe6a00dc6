using PelraRen.WPF.Commons;
using PelraRen.WPF.Config;
using PelraRen.WPF.Helpers;
using PelraRen.WPF.Models.Shared;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf;
using PuppeteerSharp;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace PelraRen.WPF.Services.Report
{
    public class PdfReportService : ReportServiceBase
    {
        public PdfReportService() : base()
        {
            EnsureDirectoryExists(PathConfig.Cache);
        }

        public override async Task<bool> Generate(string destPath, UserData currentUser, DateTimeRangeData dateTimeRangeData, MeasurementsData measurementsData, List<PfmData> pfmDataList)
        {
            try
            {
                if (pfmDataList == null || pfmDataList.Count == 0)
                {
                    throw new AppException(ErrorCode.Pdf.Unknown, "No data for PDF.");
                }

                var byMonths = SplitIntervalByMonths(pfmDataList, 6);
                var byCount = SplitIntervalByCount(pfmDataList, 50);

                List<string> cachePdfPathList = new List<string>();
                var tasks = new List<Task>();
                int pageCount = 1;

                // Cover
                string coverCachePdfPath = GenerateCacheFilePath(PathConfig.Cache, $"Page{pageCount:D2}");
                string coverPageHtml = LoadHtmlFile("Assets/html/report.html");
                coverPageHtml = ReplaceBlockInHtml(coverPageHtml, "Header", BuildHeaderHtml());
                coverPageHtml = ReplaceBlockInHtml(coverPageHtml, "Footer", BuildFooterHtml(pageCount));
                string profileHtml = BuildProfileHtml(currentUser, dateTimeRangeData, measurementsData);
                coverPageHtml = ReplaceBlockInHtml(coverPageHtml, "Profile", profileHtml);
                string chartHtml = BuildChartHtml();
                if (byMonths.Count > 0)
                {
                    if (byMonths.Count == 1)
                    {
                        string chartDataHtml = BuildChartDataHtml(currentUser, byMonths[0], "PEF", 0);
                        coverPageHtml = ReplaceBlockInHtml(coverPageHtml, "Chart", chartHtml);
                        coverPageHtml = ReplaceBlockInHtml(coverPageHtml, "ChartData", chartDataHtml);
                        pageCount++;
                    }
                    else if (byMonths.Count > 1)
                    {
                        string chartDataHtml = BuildChartDataHtml(currentUser, byMonths[0], "PEF", 0);
                        chartDataHtml += BuildChartDataHtml(currentUser, byMonths[1], "PEF", 1);
                        coverPageHtml = ReplaceBlockInHtml(coverPageHtml, "Chart", chartHtml);
                        coverPageHtml = ReplaceBlockInHtml(coverPageHtml, "ChartData", chartDataHtml);
                        pageCount++;
                    }
                }
                tasks.Add(SaveHtmlAsPdfAsync(coverPageHtml, coverCachePdfPath));
                cachePdfPathList.Add(coverCachePdfPath);

                // PEF
                for (int i = 2; i < byMonths.Count; i = i + 2)
                {
                    string cachePdfPath = GenerateCacheFilePath(PathConfig.Cache, $"Page{pageCount:D2}");
                    string chartPageHtml = LoadHtmlFile("Assets/html/report.html");
                    chartPageHtml = ReplaceBlockInHtml(chartPageHtml, "Header", BuildHeaderHtml());
                    chartPageHtml = ReplaceBlockInHtml(chartPageHtml, "Footer", BuildFooterHtml(pageCount));
                    string chartDataHtml = BuildChartDataHtml(currentUser, byMonths[i], "PEF", 0);
                    if (i + 1 < byMonths.Count) chartDataHtml += BuildChartDataHtml(currentUser, byMonths[i + 1], "PEF", 1);
                    chartPageHtml = ReplaceBlockInHtml(chartPageHtml, "Chart", chartHtml);
                    chartPageHtml = ReplaceBlockInHtml(chartPageHtml, "ChartData", chartDataHtml);
                    pageCount++;
                    tasks.Add(SaveHtmlAsPdfAsync(chartPageHtml, cachePdfPath));
                    cachePdfPathList.Add(cachePdfPath);
                }

                // FEV1
                for (int i = 0; i < byMonths.Count; i = i + 2)
                {
                    string cachePdfPath = GenerateCacheFilePath(PathConfig.Cache, $"Page{pageCount:D2}");
                    string chartPageHtml = LoadHtmlFile("Assets/html/report.html");
                    chartPageHtml = ReplaceBlockInHtml(chartPageHtml, "Header", BuildHeaderHtml());
                    chartPageHtml = ReplaceBlockInHtml(chartPageHtml, "Footer", BuildFooterHtml(pageCount));
                    string chartDataHtml = BuildChartDataHtml(currentUser, byMonths[i], "FEV1", 0);
                    if (i + 1 < byMonths.Count) chartDataHtml += BuildChartDataHtml(currentUser, byMonths[i + 1], "FEV1", 1);
                    chartPageHtml = ReplaceBlockInHtml(chartPageHtml, "Chart", chartHtml);
                    chartPageHtml = ReplaceBlockInHtml(chartPageHtml, "ChartData", chartDataHtml);
                    pageCount++;
                    tasks.Add(SaveHtmlAsPdfAsync(chartPageHtml, cachePdfPath));
                    cachePdfPathList.Add(cachePdfPath);
                }

                // Table
                if (byCount.Count > 0)
                {
                    for (int i = 0; i < byCount.Count; i++)
                    {
                        string cachePdfPath = GenerateCacheFilePath(PathConfig.Cache, $"Page{pageCount:D2}");
                        string tablePageHtml = LoadHtmlFile("Assets/html/report.html");
                        tablePageHtml = ReplaceBlockInHtml(tablePageHtml, "Header", BuildHeaderHtml());
                        tablePageHtml = ReplaceBlockInHtml(tablePageHtml, "Footer", BuildFooterHtml(pageCount));
                        tablePageHtml = ReplaceBlockInHtml(tablePageHtml, "Table", BuildTableHtml(byCount[i]));
                        pageCount++;
                        tasks.Add(SaveHtmlAsPdfAsync(tablePageHtml, cachePdfPath));
                        cachePdfPathList.Add(cachePdfPath);
                    }
                }

                // Wait all PDF generate
                await Task.WhenAll(tasks);

                EnsureDirectoryExists(Path.GetDirectoryName(destPath));
                if (File.Exists(destPath)) File.Delete(destPath);
                MergePdfFiles(cachePdfPathList, destPath);
                DeleteCacheFiles(cachePdfPathList);
                return true;
            }
            catch (AppException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new AppException(ErrorCode.Pdf.Unknown, "PDF generate error: " + ex.Message, ex);
            }
        }

        private static void MergePdfFiles(List<string> pdfFilePathList, string outputPath)
        {
            try
            {
                using (var mergedDoc = new PdfDocument())
                {
                    foreach (var file in pdfFilePathList)
                    {
                        if (!File.Exists(file))
                            throw new AppException(ErrorCode.Pdf.FileNotFound, "PDF file not found: " + file);

                        using (var doc = PdfReader.Open(file, PdfDocumentOpenMode.Import))
                        {
                            for (int i = 0; i < doc.PageCount; i++)
                            {
                                mergedDoc.AddPage(doc.Pages[i]);
                            }
                        }
                    }
                    mergedDoc.Save(outputPath);
                }
            }
            catch (AppException)
            {
                throw;
            }
            catch (IOException ex)
            {
                throw new AppException(ErrorCode.Pdf.SaveFailed, "Failed to save PDF file: " + outputPath, ex);
            }
            catch (PdfReaderException ex)
            {
                throw new AppException(ErrorCode.Pdf.MergeFailed, "Failed to merge PDF files", ex);
            }
            catch (Exception ex)
            {
                throw new AppException(ErrorCode.Pdf.Unknown, "PDF merge error " + ex.Message, ex);
            }
        }

        public static void DeleteCacheFiles(List<string> filePathList)
        {
            try
            {
                foreach (var file in filePathList)
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AppException(ErrorCode.Pdf.Unknown, "Failed to delete cache files", ex);
            }
        }

        #region HTML Utility Methods

        private string LoadHtmlFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                throw new AppException(ErrorCode.Pdf.FileNotFound, "HTML file not found: " + filePath);
            }

            return File.ReadAllText(filePath, System.Text.Encoding.UTF8);
        }

        private string ExtractBlockFromHtml(string html, string blockName)
        {
            var pattern = $@"<!--{blockName}Start-->([\s\S]*?)<!--{blockName}End-->";
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
            Match m = regex.Match(html);

            if (!m.Success)
                throw new AppException(ErrorCode.Pdf.HtmlInvalid, "HTML block not found: " + blockName);

            return m.Groups[1].Value;
        }

        private string ReplaceBlockInHtml(string html, string blockName, string processedHtml)
        {
            var pattern = $@"(<!--{blockName}Start-->)[\s\S]*?(<!--{blockName}End-->)";
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);

            if (!regex.Match(html).Success)
                throw new AppException(ErrorCode.Pdf.HtmlInvalid, "HTML block not found: " + blockName);

            // An evaluator, not a "$1...$2" pattern, so a "$" in a note or name stays literal text.
            return regex.Replace(html, m => m.Groups[1].Value + processedHtml + m.Groups[2].Value, 1);
        }

        private string ReplacePlaceholder(string processedHtml, string key, string value)
        {
            return processedHtml.Replace("{{" + key + "}}", value);
        }

        private string ReplaceLocalizationPlaceholder(string processedHtml, string key)
        {
            return ReplacePlaceholder(processedHtml, key, LanguageManager.Instance[key]);
        }

        #endregion

        #region Data Utility Methods

        private static List<List<PfmData>> SplitIntervalByMonths(List<PfmData> pfmDataList, int monthsInterval = 6)
        {
            if (pfmDataList == null || !pfmDataList.Any())
            {
                return new List<List<PfmData>>();
            }

            var sortedList = pfmDataList.OrderBy(pfmData => pfmData.MeasureDateTime).ToList();
            var startDate = sortedList.First().MeasureDateTime.Date;
            var groupedByMonth = sortedList
                .GroupBy(x => ((x.MeasureDateTime.Year - startDate.Year) * 12 + (x.MeasureDateTime.Month - startDate.Month)) / monthsInterval)
                .OrderBy(g => g.Key);

            return groupedByMonth.Select(g => g.ToList()).ToList();
        }

        private static List<List<PfmData>> SplitIntervalByCount(List<PfmData> pfmDataList, int countPerGroup = 50)
        {
            if (pfmDataList == null || !pfmDataList.Any())
            {
                return new List<List<PfmData>>();
            }

            var sortedList = pfmDataList.OrderByDescending(pfmData => pfmData.MeasureDateTime).ToList();
            var groupedList = new List<List<PfmData>>();

            int totalCount = sortedList.Count;
            int i = 0;

            while (i < totalCount)
            {
                int remainingCount = totalCount - i;
                int possibleGroupSize = Math.Min(countPerGroup, remainingCount);
                int numOfNoteExist = sortedList
                    .Skip(i)
                    .Take(possibleGroupSize)
                    .ToList()
                    .Count(x => !string.IsNullOrEmpty(x.Note));

                int adjustedGroupSize = Math.Min(countPerGroup - numOfNoteExist, remainingCount);

                if (adjustedGroupSize <= 0)
                {
                    adjustedGroupSize = 1;
                }

                var group = sortedList
                    .Skip(i)
                    .Take(adjustedGroupSize)
                    .ToList();

                groupedList.Add(group);
                i += adjustedGroupSize;
            }

            return groupedList;
        }

        private static (string, string) ToJsDataPoints(List<PfmData> pfmDataList)
        {
            var pefPoints = pfmDataList.Select(pfmData => FormattableString.Invariant($"{{ x: \"{pfmData.MeasureDateTime:yyyy-MM-dd}\", y: {pfmData.Pef} }}"));
            var finalStringsPef = "[" + string.Join(",\n", pefPoints) + "]";
            var fev1Points = pfmDataList.Select(pfmData => FormattableString.Invariant($"{{ x: \"{pfmData.MeasureDateTime:yyyy-MM-dd}\", y: {pfmData.Fev1} }}"));
            var finalStringsFev1 = "[" + string.Join(",\n", fev1Points) + "]";

            return (finalStringsPef, finalStringsFev1);
        }

        #endregion

        #region PDF Utility Methods

        private string BuildHeaderHtml()
        {
            string headerHtml = LoadHtmlFile("Assets/html/header.html");
            string processedHtml = ExtractBlockFromHtml(headerHtml, "Header");
            processedHtml = ReplaceLocalizationPlaceholder(processedHtml, "PDFFile_Title");
            processedHtml = ReplaceLocalizationPlaceholder(processedHtml, "PDFFile_SecondTitle");
            return processedHtml;
        }

        private string BuildFooterHtml(int pageCount)
        {
            var footerHtml = LoadHtmlFile("Assets/html/footer.html");
            var processedHtml = ExtractBlockFromHtml(footerHtml, "Footer");
            processedHtml = ReplacePlaceholder(processedHtml, "PDFFile_Botton_Title", $"{LanguageManager.Instance["PDFFile_Botton_Title"]} {pageCount}");
            return processedHtml;
        }

        private string BuildProfileHtml(UserData currentUser, DateTimeRangeData dateTimeRangeData, MeasurementsData measurementsData)
        {
            var profileHtml = LoadHtmlFile("Assets/html/profile.html");
            var processedHtml = ExtractBlockFromHtml(profileHtml, "Profile");
            processedHtml = ReplaceLocalizationPlaceholder(processedHtml, "PDFFile_Name");
            processedHtml = ReplaceLocalizationPlaceholder(processedHtml, "PDFFile_Sex");
            processedHtml = ReplaceLocalizationPlaceholder(processedHtml, "PDFFile_ReportDate");
            processedHtml = ReplaceLocalizationPlaceholder(processedHtml, "PDFFile_Birth");
            processedHtml = ReplaceLocalizationPlaceholder(processedHtml, "PDFFile_ReadingsRange");
            processedHtml = ReplaceLocalizationPlaceholder(processedHtml, "PDFFile_Age");
            processedHtml = ReplaceLocalizationPlaceholder(processedHtml, "PDFFile_Summary_Title");
            processedHtml = ReplaceLocalizationPlaceholder(processedHtml, "PDFFile_Summary_BestValue");
            processedHtml = ReplaceLocalizationPlaceholder(processedHtml, "PDFFile_Summary_MaxPef");
            processedHtml = ReplaceLocalizationPlaceholder(processedHtml, "PDFFile_Summary_AvgPEF");
            processedHtml = ReplaceLocalizationPlaceholder(processedHtml, "PDFFile_Summary_MaxFev1");
            processedHtml = ReplaceLocalizationPlaceholder(processedHtml, "PDFFile_Summary_AvgFEV1");
            processedHtml = ReplacePlaceholder(processedHtml, "Name", WebUtility.HtmlEncode(currentUser.Name));
            processedHtml = ReplacePlaceholder(processedHtml, "Gender", WebUtility.HtmlEncode(currentUser.GenderString));
            processedHtml = ReplacePlaceholder(processedHtml, "ReportDate", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
            processedHtml = ReplacePlaceholder(processedHtml, "DOB", currentUser.Birth?.ToShortDateString());
            processedHtml = ReplacePlaceholder(processedHtml, "ReadingsRange", dateTimeRangeData.From?.ToShortDateString() + " - " + dateTimeRangeData.To?.ToShortDateString());
            processedHtml = ReplacePlaceholder(processedHtml, "Age", $"{currentUser.Age}");
            processedHtml = ReplacePlaceholder(processedHtml, "BestValue", $"{currentUser.BestValue}");
            processedHtml = ReplacePlaceholder(processedHtml, "MaxPEF", $"{measurementsData.MaximumPef}");
            processedHtml = ReplacePlaceholder(processedHtml, "AvgPEF", $"{measurementsData.AveragePef:F0}");
            processedHtml = ReplacePlaceholder(processedHtml, "MaxFEV1", $"{measurementsData.MaximumFev1:F2}");
            processedHtml = ReplacePlaceholder(processedHtml, "AvgFEV1", $"{measurementsData.AverageFev1:F2}");
            return processedHtml;
        }

        private string BuildChartHtml()
        {
            var chartHtml = LoadHtmlFile("Assets/html/chart.html");
            return ExtractBlockFromHtml(chartHtml, "Chart");
        }

        private string BuildChartDataHtml(UserData currentUser, List<PfmData> pfmDataList, string chartType, int chartID)
        {
            var chartHtml = LoadHtmlFile("Assets/html/chart.html");
            string processedHtml = ExtractBlockFromHtml(chartHtml, "ChartData");
            processedHtml = ReplacePlaceholder(processedHtml, "ChartID", chartID.ToString());
            processedHtml = ReplacePlaceholder(processedHtml, "ChartType", chartType);
            processedHtml = ReplacePlaceholder(processedHtml, "DateFormat", DateFormatHelper.GetFormatString(currentUser.DateFormat, false));
            processedHtml = ReplacePlaceholder(processedHtml, "BestValue", currentUser.BestValue.ToString());
            if (chartType == "PEF")
            {
                processedHtml = ReplacePlaceholder(processedHtml, "ChartTitle", LanguageManager.Instance["PDFFile_List_PEF"]);
                processedHtml = ReplacePlaceholder(processedHtml, "DataPoints", ToJsDataPoints(pfmDataList).Item1);
            }
            else if (chartType == "FEV1")
            {
                processedHtml = ReplacePlaceholder(processedHtml, "ChartTitle", LanguageManager.Instance["PDFFile_List_FEV1"]);
                processedHtml = ReplacePlaceholder(processedHtml, "DataPoints", ToJsDataPoints(pfmDataList).Item2);
            }
            return processedHtml;
        }

        private string BuildTableHtml(List<PfmData> pfmDataList)
        {
            var tableHtml = LoadHtmlFile("Assets/html/table.html");
            var processedHtml = ExtractBlockFromHtml(tableHtml, "Table");
            var tmpHtml = processedHtml;
            tmpHtml = ReplaceLocalizationPlaceholder(tmpHtml, "PDFFile_List_Date");
            tmpHtml = ReplaceLocalizationPlaceholder(tmpHtml, "PDFFile_List_Time");
            tmpHtml = ReplaceLocalizationPlaceholder(tmpHtml, "PDFFile_List_PEF");
            tmpHtml = ReplaceLocalizationPlaceholder(tmpHtml, "PDFFile_List_FEV1");
            var rowTemplate = ExtractBlockFromHtml(processedHtml, "Row");
            string rowsHtml = "";
            for (int i = 0; i < pfmDataList.Count; i++)
            {
                var itemHtml = rowTemplate;
                itemHtml = ReplacePlaceholder(itemHtml, "RowDate", pfmDataList[i].MeasureDateString);
                itemHtml = ReplacePlaceholder(itemHtml, "RowTime", pfmDataList[i].MeasureTimeString);
                itemHtml = ReplacePlaceholder(itemHtml, "RowPef", pfmDataList[i].Pef.ToString());
                itemHtml = ReplacePlaceholder(itemHtml, "RowFev1", pfmDataList[i].Fev1.ToString("F2"));
                if (string.IsNullOrEmpty(pfmDataList[i].Note))
                {
                    itemHtml = ReplaceBlockInHtml(itemHtml, "NotesRow", "");
                }
                else
                {
                    var noteItemHtml = ExtractBlockFromHtml(itemHtml, "NotesRow");
                    noteItemHtml = ReplaceLocalizationPlaceholder(noteItemHtml, "PDFFile_List_Notes");
                    noteItemHtml = ReplacePlaceholder(noteItemHtml, "Note", WebUtility.HtmlEncode(pfmDataList[i].Note));
                    itemHtml = ReplaceBlockInHtml(itemHtml, "NotesRow", noteItemHtml);
                }
                rowsHtml += itemHtml;
            }
            tmpHtml = ReplaceBlockInHtml(tmpHtml, "Row", rowsHtml);
            return tmpHtml;
        }

        private async Task SaveHtmlAsPdfAsync(string htmlContent, string outputFilePath)
        {
            // 1) 本地 Chromium 直接在 base 目录
            string chromiumPath =
                Path.Combine(AppContext.BaseDirectory, "Chromium", "chrome.exe");

            if (!File.Exists(chromiumPath))
                throw new AppException(
                    ErrorCode.Pdf.ChromiumFailed,
                    "Chromium not found: " + chromiumPath
                );

            // 2) 启动 Puppeteer
            var launchOptions = new LaunchOptions
            {
                Headless = true,
                ExecutablePath = chromiumPath,
                Args = new[]
                {
                    "--no-sandbox",
                    "--disable-gpu",
                    "--allow-file-access-from-files"
                }
            };

            IBrowser browser = null;
            IPage page = null;
            string cacheHtmlPath = null;

            try
            {
                browser = await Puppeteer.LaunchAsync(launchOptions);
                page = await browser.NewPageAsync();

                // 3) 在 html 里写入 <base> 指向 Assets/html/，确保相对路径资源(如 .db)可访问
                var htmlBaseUri = new Uri(Path.GetFullPath("Assets/html/")).AbsoluteUri; // e.g. file:///.../Assets/html/

                // 每次加载都落地一个带 base 的临时 HTML 到缓存目录
                cacheHtmlPath = Path.Combine(PathConfig.Cache, $"tmp_{Guid.NewGuid():N}.html");

                string htmlWithBase =
                    Regex.IsMatch(htmlContent, @"<base\s", RegexOptions.IgnoreCase)
                        ? htmlContent
                        : new Regex(@"(?i)(<head[^>]*>)").Replace(
                              htmlContent,
                              $"$1<base href=\"{htmlBaseUri}\">",
                              1
                          );

                // 写到缓存目录并加载
                File.WriteAllText(cacheHtmlPath, htmlWithBase, System.Text.Encoding.UTF8);

                string fileUri = new Uri(cacheHtmlPath).AbsoluteUri; // EnsureDirectoryExists 已保证目录存在

                // 先加载一次页面
                await page.GoToAsync(fileUri, new NavigationOptions
                {
                    WaitUntil = new[] { WaitUntilNavigation.Networkidle0 }
                });

                // 4) 布局尺寸（按 353mm x 500mm 设计，按缩放系数换算视口）
                decimal scale = 1.25M;                   // 实际输出缩放系数（<1 为缩小）
                double mmWidth = 353;                    // 原始设计宽（mm）
                double mmHeight = 500;                   // 原始设计高（mm）

                int viewportWidth = (int)Math.Round(mmWidth / 25.4 * 96 / (double)scale);
                int viewportHeight = (int)Math.Round(mmHeight / 25.4 * 96 / (double)scale);

                // 5) 视口尺寸
                await page.SetViewportAsync(new ViewPortOptions
                {
                    Width = viewportWidth,
                    Height = viewportHeight,
                    DeviceScaleFactor = 1
                });

                // 6) 从文件 URL 加载页面（保证相对路径解析到 Assets/html/ 下）
                await page.GoToAsync(fileUri, new NavigationOptions
                {
                    WaitUntil = new[] { WaitUntilNavigation.Networkidle0 }
                });

                // 7) 导出 PDF
                var pdfOptions = new PdfOptions
                {
                    PrintBackground = true,
                    Width = $"{mmWidth}mm",
                    Height = $"{mmHeight}mm",
                    Scale = scale
                };

                await page.PdfAsync(outputFilePath, pdfOptions);
            }
            finally
            {
                // 8) 清理环境
                try
                {
                    if (!string.IsNullOrEmpty(cacheHtmlPath) && File.Exists(cacheHtmlPath))
                        File.Delete(cacheHtmlPath);
                }
                catch { /* ignore */ }

                if (page != null)
                {
                    try { await page.CloseAsync(); } catch { }
                }

                if (browser != null)
                {
                    try { await browser.CloseAsync(); } catch { }
                }
            }
        }

        #endregion
    }
}
