/*
 * Downloads a firmware package, checks it, and writes it to a chosen USB volume, driving one
 * progress bar through each phase. Each stage starts the next: the download worker's downloader
 * raises OnCompleted, which starts the checker. The checker verifies MD5 and size, then runs
 * either the extractor or the copier. Extraction completion starts the copy, and copy completion
 * deletes the temp folder and moves to the complete page. Every stage and the device-removal
 * handler share the isError flag, and a set flag diverts the chain to an error dialog.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Ionic.Zip;
using RentaZo.Helpers;
using RentaZo.Models;
using RentaZo.UserControls;

namespace RentaZo.Pages
{
    /// <summary>
    /// DownloadPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DownloadPage : Page , IPage
    {
        /// <summary>
        /// Each phase sets its own title and body text, and every switch resets the bar to 0.
        /// </summary>
        public enum PAGE_STATE
        {
            STATE_DOWNLOAD,
            STATE_EXTRACT,
            STATE_MOVE
        }
        public event MainWindow.ChangePage OnChangePage;

        /// <summary>
        /// Unzips the download into the temp folder. It runs only when fwItem.Copy is false, and
        /// its completion starts FileMove.
        /// </summary>
        private BackgroundWorker extractFile;
        /// <summary>
        /// Writes to the USB volume. It is started by checkDownloadFile for Copy items and by
        /// ExtractCompleted for the others.
        /// </summary>
        private BackgroundWorker FileMove;
        /// <summary>
        /// Started on Loaded and again by the retry choice of the network error dialog.
        /// </summary>
        private BackgroundWorker mDownloadWorker;
        /// <summary>
        /// Runs checkDownloadFile once the downloader reports completion.
        /// </summary>
        private BackgroundWorker mDownloadChecker;
        private ResumeDownloader mResumeDownloader;
       
        /// <summary>
        /// Length of the zip on disk. It is the progress maximum during extraction and the cap in
        /// ExtractProgressChanged.
        /// </summary>
        private long fileSize ;
        /// <summary>
        /// Compressed bytes of entries already extracted. It is reset to 0 when extraction begins.
        /// </summary>
        private long extractedSizeTotal ;
        private long compressedSize;
        private string compressedFileName;

        /// <summary>
        /// Uncompressed size of the entry in progress, taken from the zip progress event and used
        /// as a divisor.
        /// </summary>
        private long CurrentfileSize;
        
        /// <summary>
        /// The copy's progress maximum: one file's length for Copy items, otherwise the summed
        /// length of every source file.
        /// </summary>
        private long moveSizeTotal;
        /// <summary>
        /// Bytes of files already fully copied, added to the current file's count for progress.
        /// </summary>
        private long sendSize;
        
        private FwItem fwItem;
        private string volume;
        /// <summary>
        /// Decides which erase values are written into the metadata files.
        /// </summary>
        private bool mUpdate;
        /// <summary>
        /// Selects the USB error dialog over the network one. It is set only when this page's
        /// volume is removed.
        /// </summary>
        private bool usbDetached = false;
        /// <summary>
        /// Checked by every stage before it continues. It is cleared only by the error dialog
        /// buttons.
        /// </summary>
        private bool isError = false;
        
        /// <summary>
        /// Reads the firmware item, target volume and update flag once from storage, then wires
        /// each worker to its stage. Only the extract and copy workers report progress, because the
        /// downloader raises its own events.
        /// </summary>
        public DownloadPage()
        {
            InitializeComponent();
            versionString.Text = BuildConfig.getVersionString();
            Storage storage = App.getStorage();
            
            fwItem = storage.fwItem;
            volume = storage.volume;
            mUpdate = storage.update;
            
            extractFile = new BackgroundWorker();
            extractFile.WorkerSupportsCancellation = true;
            extractFile.DoWork += new DoWorkEventHandler(ExtractWork);
            extractFile.ProgressChanged += new ProgressChangedEventHandler(ExtractProgressChanged);
            extractFile.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ExtractCompleted);
            extractFile.WorkerReportsProgress = true;
            
            FileMove = new BackgroundWorker();
            FileMove.WorkerSupportsCancellation = true;
            FileMove.DoWork += new DoWorkEventHandler(MoveWork);
            FileMove.ProgressChanged += new ProgressChangedEventHandler(MoveProgressChanged);
            FileMove.RunWorkerCompleted += new RunWorkerCompletedEventHandler(MoveCompleted);
            FileMove.WorkerReportsProgress = true;
            
            mDownloadWorker = new BackgroundWorker();
            mDownloadWorker.WorkerSupportsCancellation = true;
            mDownloadWorker.DoWork += new DoWorkEventHandler(ResumeDownloadWorker);
            
            mDownloadChecker = new BackgroundWorker();
            mDownloadChecker.WorkerSupportsCancellation = true;
            mDownloadChecker.DoWork += new DoWorkEventHandler(checkDownloadFile);

            // Device-removal handling is tied to Loaded and Unloaded, so only a shown page reacts.
            // Loaded also starts the download.
            Loaded += DownloadPage_Loaded;
            Unloaded += DownloadPage_Unloaded;
        }

        private void DownloadPage_Unloaded(object sender, RoutedEventArgs e)
        {
            RufusHelper.GetInstance().OnDeviceRemoved -= RufusHelper_OnDeviceRemoved;
        }

        private void DownloadPage_Loaded(object sender, RoutedEventArgs e)
        {
            RufusHelper.GetInstance().OnDeviceRemoved += RufusHelper_OnDeviceRemoved;
            startDownload();
        }

        /// <summary>
        /// Cancels a downloader from an earlier attempt before creating a new one. Because this is
        /// async void, DoWork ends at the first await, and the next stage is started from
        /// OnCompleted, not from the worker's completion.
        /// </summary>
        private async void ResumeDownloadWorker(object sender, DoWorkEventArgs e)
        {
            if (mResumeDownloader != null)
            {
                mResumeDownloader.Cancel();
            }
            mResumeDownloader = new ResumeDownloader();
            
            mResumeDownloader.OnStarted += ResumeDownloader_OnStarted;
            mResumeDownloader.OnProgressChanged += ResumeDownloader_OnProgressChanged;
            mResumeDownloader.OnCompleted += ResumeDownloader_OnCompleted;

            var fwItem = App.getStorage().fwItem;
            var ret = await mResumeDownloader.StartDownloadAsync(fwItem);
            Log.i("ResumeDownloadWorker", "done. ret = "+ret);
        }

        private void ResumeDownloader_OnStarted(long contentLength)
        {
            // Download progress is a percentage, so the maximum is 100 whatever contentLength is.
            onSetMaximum(100);
            onChangeState(PAGE_STATE.STATE_DOWNLOAD);
        }

        private void ResumeDownloader_OnProgressChanged(int percent)
        {
            onChangeProgress(percent);
        }

        /// <summary>
        /// A non-empty error only marks failure; the checker still runs and shows the dialog when
        /// isError is set.
        /// </summary>
        private void ResumeDownloader_OnCompleted(string error)
        {
            if (!string.IsNullOrEmpty(error))
            {
                isError = true;
            }
            mDownloadChecker.RunWorkerAsync();
        }

        /// <summary>
        /// Reacts only to the volume this page writes to. Both flags are set before cancelling, so
        /// whichever stage ends next sees the failure and picks the USB dialog.
        /// </summary>
        private void RufusHelper_OnDeviceRemoved(string removedVolume)
        {
            if (volume.Equals(removedVolume))
            {
                isError = true;
                usbDetached = true;
                if (mResumeDownloader != null)
                {
                    mResumeDownloader.Cancel();
                }
                extractFile.CancelAsync();
                FileMove.CancelAsync();
                mDownloadWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Uses Dispatcher.Invoke so it works from any thread. showErrorDialog hands it to each
        /// dialog it opens.
        /// </summary>
        public void requestDimming(bool isDimming)
        {
            Dispatcher.Invoke(() =>
            {
                dimming.Visibility = isDimming ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void startDownload()
        {
            mDownloadWorker.RunWorkerAsync();
        }
        
        private void onChangeState(PAGE_STATE state)
        {
            // Called from worker threads, so the text change and bar reset run synchronously on
            // the UI thread.
            Dispatcher.Invoke(() =>
            {
                switch (state)
                {
                    case PAGE_STATE.STATE_DOWNLOAD :
                        processTitle.Text = LocalStringResource.GetInstance()["STR_TITLE_DL_DOWNLOAD"];
                        processText.Text = LocalStringResource.GetInstance()["STR_TEXT_DL_DOWNLOAD"];
                        break;
                    case PAGE_STATE.STATE_EXTRACT :
                        processTitle.Text = LocalStringResource.GetInstance()["STR_TITLE_DL_EXTRACT"];
                        processText.Text = LocalStringResource.GetInstance()["STR_TEXT_DL_EXTRACT"];
                        break;
                    case PAGE_STATE.STATE_MOVE :
                        processTitle.Text = LocalStringResource.GetInstance()["STR_TITLE_DL_COPY"];
                        processText.Text = LocalStringResource.GetInstance()["STR_TEXT_DL_COPY"];
                        break;
                }
                progress.Value = 0;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Sets the absolute bar value in the current phase's units: percent while downloading,
        /// bytes while extracting or copying. Invoke failures are logged instead of ending the
        /// worker.
        /// </summary>
        private void onChangeProgress(long size)
        {
            try
            {
                Dispatcher.Invoke(() => { progress.Value = size; }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            catch (Exception e)
            {
                Log.e("progress",e.StackTrace);
            }
        }

        private void onSetMaximum(long size)
        {
            Dispatcher.Invoke(() => { progress.Maximum = size; }, System.Windows.Threading.DispatcherPriority.Normal);
        }
        
        /// <summary>
        /// errorType 0 opens the network dialog with two buttons, and 1 opens the USB dialog with
        /// only OK. Other values create a dialog that is never shown. The error code replaces
        /// "[Error code]" in the blue text, and every button path clears isError before moving on.
        /// </summary>
        private void showErrorDialog(int errorType, int errorCode)
        {
            Dispatcher.Invoke(() =>
            {
                DialogCancelOk dialog = new DialogCancelOk();
                dialog.Owner = Window.GetWindow(this);
                dialog.onRequestDimming += requestDimming;
                if (errorType == 0)
                {
                    // A confirm restarts the chain from the download, and any other choice returns
                    // to media selection.
                    dialog.onButtonClick += confirm =>
                    {
                        if (confirm)
                        {
                            isError = false;
                            startDownload();
                        }
                        else
                        {
                            isError = false;
                            OnChangePage(PAGE_ID.SELECT_MEDIA);
                        }
                    };
                    dialog.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_NETERROR"])
                        .setBlueText(LocalStringResource.GetInstance()["STR_TEXT_PU_ERRORCODE"].Replace("[Error code]", errorCode+""))
                        .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_NETERROR"])
                        .setButton1(LocalStringResource.GetInstance()["STR_BTN_CM_CANCEL"])
                        .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_RETRY"]).ShowDialog();
                }
                else if (errorType == 1)
                {
                    // Both outcomes return to media selection, since only one button is set.
                    dialog.onButtonClick += confirm =>
                    {
                        isError = false;
                        OnChangePage(PAGE_ID.SELECT_MEDIA);
                    };
                    dialog.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_USBERROR"])
                        .setBlueText(LocalStringResource.GetInstance()["STR_TEXT_PU_ERRORCODE"].Replace("[Error code]", errorCode+""))
                        .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_USBERROR"])
                        .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_OK"]).ShowDialog();
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Runs on the checker's thread after the downloader finishes. A prior error goes straight
        /// to a dialog: the USB one with ERR_USB_DETACHED if the stick was removed, otherwise the
        /// network one with ERR_DOWNLOAD_FAILED.
        /// </summary>
        private void checkDownloadFile(object sender, DoWorkEventArgs e)
        {
            if (isError)
            {
                showErrorDialog(usbDetached ?1:0,usbDetached? Error.ERR_USB_DETACHED : Error.ERR_DOWNLOAD_FAILED);
                return;
            }
            
            // The local name is the first URL's last segment with its query removed. Example:
            // ".../fw/pkg.zip?sig=abc" ends in "pkg.zip?sig=abc", Uri.Query is "?sig=abc", so
            // destFile is "pkg.zip". ExtractWork and MoveWork repeat this, so all three name the
            // same file under temp.
            var query = new Uri(fwItem.Urls[0]).Query;
            var arr = fwItem.Urls[0].Split('/');
            string destFile = arr[arr.Length - 1];
            if (query.Length > 0)
            {
                destFile = destFile.Replace(query, "");
            }
            
            string download_path = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(),"temp",destFile));

            string computedMd5;
            using (MD5 md5 = MD5.Create())
            using (var stream = File.OpenRead(download_path))
            {
                byte[] hash = md5.ComputeHash(stream);
                // Lowercase hex without dashes, compared with fwItem.Md5 by exact string equality,
                // so the expected value must be in the same form.
                computedMd5 = BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
            }
            
            FileInfo fileInfo = new FileInfo(download_path);
            
            if (fwItem.Md5 != computedMd5)
            {
                isError = true;
                showErrorDialog(0, Error.ERR_DOWNLOAD_INVALID_MD5);
                return;
            }

            // Both the MD5 and size failures use the network dialog, whose confirm starts a fresh
            // download.
            if (fileInfo.Length != fwItem.Actual_content_size)
            {
                isError = true;
                showErrorDialog(0, Error.ERR_DOWNLOAD_INVALID_SIZE);
                return;
            }
            
            if (!isError)
            {
                // Copy items are written to the stick as downloaded, and other items are treated
                // as zip archives and extracted first.
                if (fwItem.Copy)
                {
                    FileMove.RunWorkerAsync();
                }
                else
                {
                    extractFile.RunWorkerAsync();
                }
            }
        }

        private void ExtractCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // ExtractWork catches its own exceptions and records them in isError, so this handler
            // checks the flag rather than e.Error.
            if (isError)
            {
                showErrorDialog(1, Error.ERR_EXTRACT_FAILED);
                return;
            }
            FileMove.RunWorkerAsync();
        }
        
        private void ExtractProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState carries the current entry's bytes done, not a percent. Scaling by
            // compressedSize/CurrentfileSize turns it into compressed bytes, added to the finished
            // entries. Example: 500 of 1000 bytes done, entry compressed to 400, 3000 already
            // done: 500/1000*400+3000 = 3200.
            long currentSize =
                (long)((double)(long)e.UserState / CurrentfileSize * compressedSize) + extractedSizeTotal;
            // Stops the bar from passing its maximum.
            if (currentSize > fileSize)
            {
                currentSize = fileSize;
            }

            onChangeProgress(currentSize);
        }


        /// <summary>
        /// Sets the maximum to the zip's byte length and counts progress in compressed bytes, so
        /// the finished entries add up to about that length. Entries are extracted one at a time,
        /// so each one's compressed size is stored before its progress events fire. Any exception
        /// is logged and becomes isError for ExtractCompleted.
        /// </summary>
        private void ExtractWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                onChangeState(PAGE_STATE.STATE_EXTRACT);
                var query = new Uri(fwItem.Urls[0]).Query;
                var arr = fwItem.Urls[0].Split('/');
                string destFile = arr[arr.Length - 1];
                if (query.Length > 0)
                {
                    destFile = destFile.Replace(query, "");
                }
            
                string zipFilePath = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(),"temp",destFile));
                string extractPath = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(),"temp"));

                var fileInfo = new FileInfo(zipFilePath);
                fileSize = fileInfo.Length;
                onSetMaximum(fileSize);
                using (ZipFile zip = ZipFile.Read(zipFilePath))
                {
                    extractedSizeTotal = 0;
                    zip.ExtractProgress += ZipExtractProgress;
                    
                    foreach (var zipEntry in zip)
                    {
                        compressedFileName = zipEntry.FileName;
                        // Throws IOException if the entry name resolves outside temp, which ends
                        // extraction through the catch. Only the check matters here, since Extract
                        // takes the base folder.
                        GetPathInside(extractPath, zipEntry.FileName);
                        compressedSize = zipEntry.CompressedSize;
                        zipEntry.Extract(extractPath, ExtractExistingFileAction.OverwriteSilently);
                        // Added after the entry finishes, so the next entry's progress starts from
                        // this total.
                        extractedSizeTotal += compressedSize;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.e("extract" ,exception.ToString());
                isError = true;
            }
        }
        
        

        /// <summary>
        /// Resolves relativePath against basePath and throws IOException unless the result is the
        /// base itself or lies beneath it. A separator is appended before the prefix test, so
        /// "C:\tempX" is not accepted under "C:\temp". Example: base "C:\app\temp" with "..\x.bin"
        /// resolves to "C:\app\x.bin" and throws, while "sub\a.bin" returns
        /// "C:\app\temp\sub\a.bin". The comparison ignores case, and null gives the base.
        /// </summary>
        private static string GetPathInside(string basePath, string relativePath)
        {
            string root = Path.GetFullPath(basePath);
            string full = Path.GetFullPath(Path.Combine(root, relativePath ?? string.Empty));
            string rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? root
                : root + Path.DirectorySeparatorChar;
            if (!full.Equals(root, StringComparison.OrdinalIgnoreCase) &&
                !full.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Path is outside of " + root + ": " + relativePath);
            }
            return full;
        }

        private void ZipExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            // Skips events with no byte total, which also keeps CurrentfileSize from being zero
            // when it is used as a divisor.
            if (e.TotalBytesToTransfer > 0)
            {
                CurrentfileSize = e.TotalBytesToTransfer;
                // Passed through ReportProgress as UserState, in place of a percentage.
                extractFile.ReportProgress(0, e.BytesTransferred);
            }
        }

        private void MoveCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only a successful copy reaches Delete. A failure shows the USB dialog with
            // ERR_COPY_FAILED.
            if (isError)
            {
                showErrorDialog(1, Error.ERR_COPY_FAILED);
                return;
            }

            Delete();
        }

        private void MoveProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // bytesRead of the file being copied, passed as UserState, plus sendSize of the files
            // already copied. Example: 300 bytes into the second file after a 1000-byte first file
            // gives 1300.
            long progressValue = (long)e.UserState + sendSize;
            // Caps the value at the bar's maximum.
            if (progressValue > moveSizeTotal)
            {
                progressValue = moveSizeTotal;
            }

            onChangeProgress(progressValue);
        }

        /// <summary>
        /// MatchEvaluator callbacks for MoveWork. Each ignores its match and returns a fixed text,
        /// and this one stamps the current local time as twelve digits, yyyyMMddHHmm.
        /// </summary>
        private string changeDate(Match matchExpression)
        {
            return "date:" + DateTime.Now.ToString("yyyyMMddHHmm");
        }

        /// <summary>
        /// Replaces an underscore and eight digits with an underscore and the twelve-digit
        /// timestamp, so the token grows by four digits.
        /// </summary>
        private string changeVersion(Match matchExpression)
        {
            return "_" + DateTime.Now.ToString("yyyyMMddHHmm");
        }
        
        /// <summary>
        /// Used when this is not an update. The erase_flash variants always write the padded
        /// spacing shown here, whatever the original spacing was.
        /// </summary>
        private string changeEraseTrue(Match matchExpression)
        {
            return "erase:Yes";
        }

        private string changeEraseFlashTrue(Match matchExpression)
        {
            return "erase_flash         = 1";
        }
        
        private string changeEraseFalse(Match matchExpression)
        {
            return "erase:No";
        }

        private string changeEraseFlashFalse(Match matchExpression)
        {
            return "erase_flash         = 0";
        }
        
        /// <summary>
        /// Copies to the volume root joined with Target_path. Copy items copy the single downloaded
        /// file, and other items have their extracted Source_path folder patched and then copied
        /// whole. Both paths use 1 MB blocks and report the current file's byte count as UserState.
        /// Exceptions are logged and set isError for MoveCompleted.
        /// </summary>
        private void MoveWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                onChangeState(PAGE_STATE.STATE_MOVE);
                // Example: volume "E" with Target_path "fw\new" resolves under "E:\" to
                // "E:\fw\new". Any path leaving that root throws.
                string destPath = GetPathInside(volume + Path.VolumeSeparatorChar + Path.DirectorySeparatorChar, fwItem.Target_path);
                Directory.CreateDirectory(destPath);
                if (fwItem.Copy)
                {
                    var query = new Uri(fwItem.Urls[0]).Query;
                    var arr = fwItem.Urls[0].Split('/');
                    string destFile = arr[arr.Length - 1];
                    if (query.Length > 0)
                    {
                        destFile = destFile.Replace(query, "");
                    }
            
                    string binPath = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), "temp", destFile));
                    
                    FileInfo copyFileInfo = new FileInfo(binPath);
                    moveSizeTotal = copyFileInfo.Length;
                    onSetMaximum(moveSizeTotal);
                    string newfileName = Path.Combine(destPath, copyFileInfo.Name);
                    long blockSize = 1024 * 1024;
                    long bytesRead = 0;
                    long fileLength = copyFileInfo.Length;
                    byte[] buffer = new byte[blockSize];
                    using (FileStream streamFrom = new FileStream(copyFileInfo.FullName, FileMode.Open))
                    using (FileStream streamTo = new FileStream(newfileName, FileMode.Create))
                    {
                        while (bytesRead < fileLength)
                        {
                            // Read may return fewer bytes than the buffer holds, and only that
                            // many are written and counted.
                            int read = streamFrom.Read(buffer, 0, buffer.Length);
                            bytesRead += read;
                            streamTo.Write(buffer, 0, read);
                            FileMove.ReportProgress(0, bytesRead);
                        }

                        streamTo.Flush();
                    }
                }
                else
                {
                    // Keeps Source_path inside temp, where the archive was extracted.
                    string sourcePath = GetPathInside(Path.Combine(Directory.GetCurrentDirectory(),"temp"), fwItem.Source_path);
                    // meta.dat gets its date value restamped and erase set to Yes for a fresh
                    // write or No for an update, then is rewritten in full.
                    if (File.Exists(Path.Combine(sourcePath,"meta.dat")))
                    {
                        string metaDat = File.ReadAllText(Path.Combine(sourcePath, "meta.dat"));
                        metaDat = Regex.Replace(metaDat, "date:[0-9]+", new MatchEvaluator(changeDate));
                        if (!mUpdate)
                        {
                            metaDat = Regex.Replace(metaDat, "erase:[a-zA-Z]+", new MatchEvaluator(changeEraseTrue));
                        }
                        else
                        {
                            metaDat = Regex.Replace(metaDat, "erase:[a-zA-Z]+", new MatchEvaluator(changeEraseFalse));
                        }
                        using (StreamWriter streamWriter = new StreamWriter(Path.Combine(sourcePath, "meta.dat"), false))
                        {
                            streamWriter.Write(metaDat);
                        }
                    }
                    FileInfo file = new FileInfo(Path.Combine(sourcePath, "MGS03-upgrade.dat"));
                    // The upgrade file is patched only when it is under 2048 bytes and its first
                    // line contains "[common]".
                    if (file.Exists && file.Length < 2048)
                    {
                        StreamReader reader = file.OpenText();
                        string text = reader.ReadLine();
                        reader.Close();
                        if (text.Contains("[common]"))
                        {
                            string upgradeDat = File.ReadAllText(Path.Combine(sourcePath, "MGS03-upgrade.dat"));
                            // Eight-digit suffixes become the timestamp, and erase_flash becomes 1
                            // for a fresh write or 0 for an update.
                            upgradeDat = Regex.Replace(upgradeDat, "_[0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9]", new MatchEvaluator(changeVersion));
                            if (!mUpdate)
                            {
                                upgradeDat = Regex.Replace(upgradeDat, @"erase_flash\s+=\s[0-1]", new MatchEvaluator(changeEraseFlashTrue));
                            }
                            else
                            {
                                upgradeDat = Regex.Replace(upgradeDat, @"erase_flash\s+=\s[0-1]", new MatchEvaluator(changeEraseFlashFalse));
                            }
                            using (StreamWriter streamWriter = new StreamWriter(Path.Combine(sourcePath, "MGS03-upgrade.dat"), false))
                            {
                                streamWriter.Write(upgradeDat);
                            }
                        }
                    }
                    DirectoryInfo sourceDirectory = new DirectoryInfo(sourcePath);
                    
                    // Files in subfolders are counted and copied too, into the same subfolders on
                    // the stick.
                    foreach (FileInfo fi in sourceDirectory.GetFiles("*", SearchOption.AllDirectories))
                    {
                        moveSizeTotal += fi.Length;
                    }
                    // The total is summed before copying, so the maximum is set before the first
                    // byte moves.
                    FileInfo[] sourceFiles = sourceDirectory.GetFiles("*", SearchOption.AllDirectories);
                    onSetMaximum(moveSizeTotal);
                    foreach (FileInfo fileInfo in sourceFiles)
                    {
                        // Reattaches the path relative to the source folder under destPath.
                        // Example: source "C:\app\temp\fw" and file "C:\app\temp\fw\sub\a.bin"
                        // give "sub\a.bin", written to destPath\sub\a.bin.
                        string newfileName = Path.Combine(destPath, fileInfo.FullName.Substring(sourceDirectory.FullName.Length).TrimStart(Path.DirectorySeparatorChar));
                        Directory.CreateDirectory(Path.GetDirectoryName(newfileName));
                        long blockSize = 1024 * 1024;
                        long bytesRead = 0;
                        long fileLength = fileInfo.Length;
                        byte[] buffer = new byte[blockSize];
                        using (FileStream streamFrom = new FileStream(fileInfo.FullName, FileMode.Open))
                        using (FileStream streamTo = new FileStream(newfileName, FileMode.Create))
                        {
                            while (bytesRead < fileLength)
                            {
                                int read = streamFrom.Read(buffer, 0, buffer.Length);
                                bytesRead += read;
                                streamTo.Write(buffer, 0, read);
                                FileMove.ReportProgress(0, bytesRead);
                            }

                            streamTo.Flush();
                        }
                        // Added after each file completes, so the next file's progress counts from
                        // here.
                        sendSize += fileLength;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.e("copy",exception.ToString());
                isError = true;
            }
        }

        /// <summary>
        /// On success, removes the whole temp folder, both the download and the extracted files,
        /// then switches to the complete page on the UI thread. If isError is set, it does nothing.
        /// </summary>
        private void Delete()
        {
            if (!isError)
            {
                string extractPath = Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), "temp"));
                if (Directory.Exists(extractPath))
                {
                    Directory.Delete(extractPath, true);
                }

                Dispatcher.Invoke(() => { OnChangePage(PAGE_ID.COMPLETE); },
                    System.Windows.Threading.DispatcherPriority.Normal);
            }
        }
    }
}
