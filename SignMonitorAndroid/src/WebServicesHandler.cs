/*
 * Connects a sign player to a remote web service so it can register the player, post status, post
 * screenshots and upload log files. Each outbound call first tests the configured credentials and
 * then makes sure a player profile is registered. The profile the server returns, and its
 * deployment ids, are kept in fields shared by later calls. A log upload gathers debug,
 * proof-of-play and report-data logs, merges rolled pieces into files in an upload directory, and
 * hands them to an asynchronous log client whose events finish the run. A record file of uploaded
 * logs in that directory, which can be restored from a backup copy, decides which log files count
 * as new.
 */
using RENRORIX.Contracts;
using System;
using ZalvaTro.WebServicesClient.filetransfer;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Xml;
using ZalvaTro.WebServicesShared;
using ZalvaTro.WebServicesClient;
using CommonShared;
using ContentManager.DataModel;
using log4net.Appender;
using MiscUtilityFunctions = CommonShared.MiscUtilityFunctions;


namespace SignMonitor
{
    /// <summary>
    /// An instance keeps state between calls: the registered profile, the current deployment id
    /// and, while a log upload runs, the log client and its two file lists.
    /// </summary>
    public class WebServicesHandler
    {
        private PlayerProfile _PlayerProfile;
        /// <summary>
        /// Upload directory under the root directory; it stays empty until UploadLogs first sets
        /// it, and the cleanup and upload steps use it only after that.
        /// </summary>
        private string _LogUploadPath = string.Empty;
        /// <summary>
        /// Non-null exactly while a log upload runs. UploadLogs refuses to start a second upload
        /// while it is set, and the Canceled, Error and FileUploaded handlers each dispose it and
        /// set it back to null.
        /// </summary>
        private LogClient _LogClient;
        /// <summary>
        /// Paths of the merged files inside the upload directory that are handed to the log client;
        /// cleared by CleanOutUploadDirectory.
        /// </summary>
        private List<string> _LogFilesToUpload = new List<string>();
        /// <summary>
        /// Source log files that went into the merged files; they are added to the uploaded record
        /// only in LogClient_FileUploaded.
        /// </summary>
        private List<LogFile> _LogFilesMerged = new List<LogFile>();
        private string _ProfileName;
        /// <summary>
        /// Uppercased id taken from the config or from the active cached deployment; after a
        /// registration it holds the comma-joined deployment ids of the returned profile instead.
        /// </summary>
        private string _DeploymentId;
        private readonly log4net.ILog _Log;
        /// <summary>
        /// Set by the as cast in the constructor, which gives null for any other ISystemConfig
        /// implementation; UpdateSystemConfigInfo reads it with null-conditional access.
        /// </summary>
        private SystemConfig _SystemConfig;

        public IDataStore DataStore { get; }
        /// <summary>
        /// Forces the next EnsurePlayerProfileExists to register again; it is set only in
        /// UpdateSystemConfigInfo and cleared only after a successful PutPlayer.
        /// </summary>
        private bool _DeploymentIdChanged = false;

        public WebServicesHandler(IDataStore dataStore, log4net.ILog logger, ISystemConfig systemConfig)
        {
            DataStore = dataStore;
            _Log = logger;
            _SystemConfig = systemConfig as SystemConfig;
            // Runs here while _DeploymentId is still null, so any non-null config id sets the
            // change flag; with no profile held yet, the first call would register anyway.
            UpdateSystemConfigInfo();
        }

        public void UpdateSystemConfigInfo()
        {
            // Compares the raw config value with the value held before this call, so the check has
            // to run ahead of the assignment below.
            if (_DeploymentId != _SystemConfig?.DeploymentId)
            {
                _DeploymentIdChanged = true;
            }

            _DeploymentId = _SystemConfig?.DeploymentId?.ToUpper();
            // When the config gives no id, this falls back to the first cached deployment marked
            // Active; with none, the id stays null or empty.
            if (string.IsNullOrEmpty(_DeploymentId))
            {
                var deploymentData = _SystemConfig?.CachedDeploymentData?.FirstOrDefault(a => a.Active);
                if (deploymentData != null)
                {
                    _DeploymentId = deploymentData.DeploymentURL.DeploymentName.ToUpper();
                }
            }
        }

        private PlayerRestClient CreatePlayerRestClient()
        {
            // Credentials and port are read from the config on every call, so a changed config
            // takes effect with the next client created.
            GetConnectionProperties(out string username, out string password, out int port);
            return new PlayerRestClient(ZalvatroServicesUrl, port, username, password);
        }

        private string ZalvatroServicesUrl
        {
            get
            {
                // Recomputed on every access. An empty hostname falls back to an http URI for the
                // loopback address with no explicit port, for which PortFromUrl returns 80.
                var hostname = _SystemConfig.ZalvatroServicesConnectionProperties.Hostname;
                if (string.IsNullOrEmpty(hostname))
                {
                    hostname = new UriBuilder("http", IPAddress.Loopback.ToString()).ToString();
                }
                return hostname;

            }
        }

        private void GetConnectionProperties(out string userName, out string password, out int port)
        {
            userName = string.Empty;
            password = string.Empty;
            // The user name joins company and user with a backslash; for example, company north
            // and user player1 give north\player1.
            userName = _SystemConfig.ZalvatroServicesConnectionProperties.Company + "\\" + _SystemConfig.ZalvatroServicesConnectionProperties.Username;
            password = _SystemConfig.ZalvatroServicesConnectionProperties.Password;
            port = PortFromUrl();
        }

        /// <summary>
        /// Returns the port from the services URL, or 80 when the string is not a well-formed
        /// absolute URI, such as a bare hostname.
        /// </summary>
        private int PortFromUrl()
        {
            if (Uri.IsWellFormedUriString(ZalvatroServicesUrl, UriKind.Absolute))
            {
                var uri = new Uri(ZalvatroServicesUrl);
                // For example, a URL with an explicit port 8080 yields 8080, while an https URL
                // without a port yields the scheme default 443.
                return uri.Port;
            }

            return 80;
        }


        private void SetPlayerProfile(PlayerProfile value)
        {
            _PlayerProfile = value;
            if (value != null)
            {
                // Names and ids are each comma-joined in DeviceProfiles order, so ids A and B give
                // "A,B"; a null profile clears the stored profile but leaves the previous names
                // and ids in place.
                _ProfileName = CommaDelimitedProfileNames(value);
                _DeploymentId = CommaDelimitedDeploymentIds(value);
            }
        }

        private string CommaDelimitedDeploymentIds(PlayerProfile player)
        {
            string result = string.Empty;
            if (player?.DeviceProfiles != null)
            {
                // Returns an empty string when the profile or its device profiles are null, and
                // also when the list is empty.
                var list = player.DeviceProfiles.Select(s => s.DeploymentId).ToList();
                result = string.Join(",", list);
            }
            return result;
        }

        private string CommaDelimitedProfileNames(PlayerProfile player)
        {
            string result = string.Empty;
            if (player?.DeviceProfiles != null)
            {
                var list = player.DeviceProfiles.Select(s => s.ProfileName).ToList();
                result = string.Join(",", list);
            }
            return result;
        }

        private void LogMessage(string message)
        {
            _Log.Info(message);
        }

        private void LogPlayerClientError(Exception ex)
        {
            string errMsg;
            // Only an HTTP response carried by an inner WebException supplies the status
            // description, and that response is disposed once its text is copied. Any other
            // exception logs its own trimmed message.
            var webEx = ex.InnerException as WebException;
            if (webEx?.Response is HttpWebResponse)
            {
                errMsg = string.Copy(((HttpWebResponse)webEx.Response).StatusDescription);
                webEx?.Response?.Dispose();
            }
            else
            {
                errMsg = ex.Message.Trim();
            }
            LogMessage(errMsg);
        }

        private void GetCompleteStatusForDeploymentIds(List<string> deploymentIds)
        {
            try
            {
                PlayerRestClient playerRestClient = CreatePlayerRestClient();
                LogMessage("Sending request..." + Environment.NewLine);
                // The raw status text is logged as returned; failures are logged, not thrown.
                string status = playerRestClient.GetCompleteStatusesForDeploymentIds(deploymentIds);
                LogMessage(status + Environment.NewLine);
            }
            catch (Exception ex)
            {
                LogPlayerClientError(ex);
            }
        }

        public void UploadLogs(string playerName)
        {
            // The log client field serves as the in-progress marker, so a second call made while
            // an upload runs only logs a message and returns.
            if (_LogClient != null)
            {
                LogMessage("Log upload already in progress...");
                return;
            }
            _LogUploadPath = Path.Combine(_SystemConfig.RootDirectory, "UploadedLogs");
            // The directory has to be set before this cleanup. The cleanup deletes leftovers of an
            // earlier run and restores the record from its backup when the record is empty.
            CleanOutUploadDirectory();
            // A failed credential test or a failed registration stops the upload before any file
            // work; the error has already been logged.
            if (!ValidateConnection(playerName))
            {
                return;
            }

            // Candidates are listed before SnapshotLogs rolls the appenders, so the list holds the
            // files that were present before the roll.
            var uploadCandidates = GetAllUploadCandidates();
            SnapshotLogs();
            var uploadedFiles = Path.Combine(_LogUploadPath, "LogFilesUploadedRecord.xml");
            LogFileList uploadedLogsRecord = GetRecordOfPreviouslyUploaded(uploadedFiles);
            // Leaves the merged files in _LogFilesToUpload and their sources in _LogFilesMerged,
            // and saves the pruned record.
            FilterUploadCandidates(uploadCandidates, uploadedFiles, uploadedLogsRecord);
            ZalvatroCredentials zalvatroCredentials = new ZalvatroCredentials
            {
                Company = _SystemConfig.ZalvatroServicesConnectionProperties.Company,
                Username = _SystemConfig.ZalvatroServicesConnectionProperties.Username,
                Password = _SystemConfig.ZalvatroServicesConnectionProperties.Password
            };
            // The Ready handler starts the file upload; the Canceled, Error and FileUploaded
            // handlers each end the run and clean the directory.
            _LogClient = new LogClient(ZalvatroServicesUrl, zalvatroCredentials);
            _LogClient.Canceled += LogClient_Canceled;
            _LogClient.Error += LogClient_Error;
            _LogClient.FileUploaded += LogClient_FileUploaded;
            _LogClient.Ready += LogClient_Ready;
            _LogClient.StartAsync(_PlayerProfile);
            // The rest of the upload work happens in the event handlers after this method has
            // returned.
            LogMessage("Upload Logs in progress - Authenticating...");
        }

        private void FilterUploadCandidates(List<string> allFileUploadCandidates, string uploadedFiles,
            LogFileList uploadedLogsRecords)
        {
            List<ILogFile> workingList = new List<ILogFile>();
            // Without a record, nothing is merged or uploaded and no record is saved.
            if (uploadedLogsRecords != null)
            {
                foreach (var logFileName in allFileUploadCandidates)
                {
                    try
                    {
                        // Matching uses an exact, case-sensitive comparison of full paths. A
                        // candidate deleted since it was listed is skipped.
                        var foundFiles = uploadedLogsRecords.Files.Where(a => a.FileName.Equals(logFileName));
                        if (!foundFiles.Any() && File.Exists(logFileName))
                        {
                            LogFile logFile = new LogFile(logFileName);
                            workingList.Add(logFile);
                            _Log.DebugFormat("file: {0}, not previously uploaded", logFileName);
                        }
                    }
                    catch (Exception e)
                    {
                        _Log.Error(e);
                    }
                }

                // Only files that passed the filter are grouped and merged, so files already in
                // the record are not merged again.
                ConcatinateRolledFiles(workingList);
                //find any files that are no longer out there, so they dont keep building up and get
                //deleted from the list of files that have already been uploaded
                CleanupLogFileList(allFileUploadCandidates, uploadedLogsRecords);
                // The record is saved even when nothing new was found, which updates the write
                // time that UploadStatus reports.
                uploadedLogsRecords.SaveLogFileList(uploadedFiles);
            }
            else
            {
                _Log.Debug("No uploadedLogs file, so nothing will be uploaded");
            }
        }

        private LogFileList GetRecordOfPreviouslyUploaded(string uploadedFiles)
        {
            if (!Directory.Exists(_LogUploadPath))
            {
                try
                {
                    Directory.CreateDirectory(_LogUploadPath);
                }
                catch (Exception ex)
                {
                    // Errors creating the directory are logged through the shared logger, not
                    // rethrown; the record is then loaded or created regardless.
                    Logging.Logger?.Error(ex);
                }
            }

            if (File.Exists(uploadedFiles))
            {
                return LogFileList.LoadLogFileList(uploadedFiles);
            }

            return LogFileList.CreateDefaultLogFileList(uploadedFiles);
        }

        private void CleanOutUploadDirectory()
        {
            // Both lists are emptied at the start of each run and after each finished, failed or
            // canceled upload, so paths from an earlier run never reach the client.
            _LogFilesToUpload.Clear();
            _LogFilesMerged.Clear();
            var uploadedLogsFileName = Path.Combine(_LogUploadPath, "LogFilesUploadedRecord.xml");
            var backupLogFileName = Path.Combine(_LogUploadPath, "backupLogFilesUploaded.xml");
            try
            {
                bool uploadLogsFilesNull = false;
                bool backupLogFilesUploadedNull = false;
                // A zero-length record counts as empty. It is replaced by the backup only when the
                // backup exists and is non-empty; for example, a 0-byte record and a 2 KB backup
                // lead to the backup being copied over the record.
                if (File.Exists(uploadedLogsFileName))
                {
                    using (FileStream stream = File.Open(uploadedLogsFileName, FileMode.Open, FileAccess.Read))
                    {
                        if (stream.Length <= 0)
                        {
                            uploadLogsFilesNull = true;
                        }
                    }
                }

                if (File.Exists(backupLogFileName))
                {
                    using (FileStream stream = File.Open(backupLogFileName, FileMode.Open, FileAccess.Read))
                    {
                        if (stream.Length <= 0)
                        {
                            backupLogFilesUploadedNull = true;
                        }
                    }
                }

                if (uploadLogsFilesNull && File.Exists(backupLogFileName) && !backupLogFilesUploadedNull)
                {
                    File.Copy(backupLogFileName, uploadedLogsFileName, true);
                }


                if (Directory.Exists(_LogUploadPath))
                {
                    // Every other file in the directory is deleted, including merged logs left by
                    // an earlier run. The record and its backup are kept because their paths equal
                    // the combined names exactly.
                    var files = Directory.GetFiles(_LogUploadPath);
                    if (files.Any())
                    {
                        foreach (var file in files)
                        {
                            if (!string.Equals(file, uploadedLogsFileName) && !string.Equals(file, backupLogFileName))
                            {
                                File.Delete(file); // Clean up the log upload directory
                            }
                        }
                    }
                }
                else
                {
                    Directory.CreateDirectory(_LogUploadPath);
                }

            }
            catch (Exception ex)
            {
                // Any IO error stops the rest of the cleanup and is only logged.
                _Log?.Error(ex);
            }
        }

        private List<string> GetAllUploadCandidates()
        {
            List<string> filesToProcess = new List<string>();
            // Each source directory is searched for names starting with its prefix, and the lists
            // are joined in the order debug, proof-of-play, report-data.
            var debugLogFileList = GetFiles(Path.GetFullPath(_SystemConfig.FullDebugLogDirectory), "PlayerLog");
            var popLogFileList = GetFiles(Path.GetFullPath(_SystemConfig.FullProofOfPlayLogDirectory), "Plays");
            var damLogFileList = GetFiles(Path.GetFullPath(_SystemConfig.FullReportDataLogDirectory), "ReportDataLog");

            filesToProcess.AddRange(debugLogFileList);
            filesToProcess.AddRange(popLogFileList);
            filesToProcess.AddRange(damLogFileList);
            return filesToProcess;
        }

        private void SnapshotLogs()
        {
            IAppender[] appenders = null;
            // Only a logger of type EasyLogWrapper exposes its appenders; with any other logger,
            // nothing is rolled.
            var easyLogAdapter = _Log as EasyLogWrapper;
            if (easyLogAdapter != null)
            {
                appenders = easyLogAdapter.GetAppenders();
            }

            if (appenders != null)
            {
                foreach (var appender in appenders)
                {
                    // Appenders are picked by type name, ignoring case, and rolled through
                    // ICustomRollingAppender. A failed roll is logged, and the remaining appenders
                    // are still processed.
                    if (appender.GetType().Name.Equals("CustomRollingAppender",StringComparison.OrdinalIgnoreCase))
                    {
                        ICustomRollingAppender customRollingAppender = appender as ICustomRollingAppender;
                        try
                        {
                            customRollingAppender?.RollFile();
                        }
                        catch (Exception ex)
                        {
                            _Log.Error(ex);
                        }
                    }
                }
            }
        }

        private bool ValidateConnection(string playerName)
        {
            var connected = true;
            try
            {
                string company = _SystemConfig.ZalvatroServicesConnectionProperties.Company;
                string username = _SystemConfig.ZalvatroServicesConnectionProperties.Username;
                string password = _SystemConfig.ZalvatroServicesConnectionProperties.Password;

                var authenticationResult = string.Empty;
                try
                {
                    // Any exception from the test is logged here and leaves the result empty, so
                    // the check below then fails as well.
                    authenticationResult = TestAuthenticateUsername(company, username, password, ZalvatroServicesUrl);
                }
                catch (Exception ex)
                {
                    LogPlayerClientError(ex);
                }
                // Only the word success, in any letter case, passes. The thrown message reports
                // whether a password was given, not the password itself.
                if (!authenticationResult.Equals("success", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(String.Format("Failed to Authenticate. Logs will not be uploaded. Company: {0}, Username: {1}, Password Provided: {2}, Url: {3}", company, username, String.IsNullOrEmpty(password) ? "NO" : "YES", ZalvatroServicesUrl));
                }
                var playerClient = CreatePlayerRestClient(); // always create a new rest client
                // Registers the player when needed. An error here also makes the method return
                // false.
                EnsurePlayerProfileExists(playerClient, playerName);
            }
            catch (Exception ex)
            {
                LogPlayerClientError(ex);
                connected = false;
            }
            return connected;
        }

        private void ConcatinateRolledFiles(List<ILogFile> workingList)
        {
            foreach (var logFile in workingList)
            {
                try
                {
                    // Every working file triggers a grouping, but each group is merged only once:
                    // when a later member of the group comes up, its merged file is already in
                    // _LogFilesToUpload.
                    if (File.Exists(logFile.FileName))
                    {
                        string fileNameWithoutExt = Path.GetFileNameWithoutExtension(logFile.FileName);
                        // Group members share the file name with its last extension removed. For
                        // example, PlayerLog.txt.1 and PlayerLog.txt.2 both give PlayerLog.txt and
                        // are merged into a file of that name in the upload directory.
                        var workingSet = workingList.Where(a =>
                        {
                            var result = Path.GetFileNameWithoutExtension(a.FileName);
                            return result != null && result.Equals(fileNameWithoutExt);
                        });
                        if (workingSet != null && workingSet.Any())
                        {
                            var workingMergeList = workingSet.ToList();
                            var firstFileNoExt = Path.GetFileNameWithoutExtension(workingMergeList.First().FileName);
                            // The check compares file names only, so any earlier merged file with
                            // the same base name also blocks this merge.
                            if (!_LogFilesToUpload.Exists(a =>
                            {
                                var fileName = Path.GetFileName(a);
                                return fileName != null && fileName.Equals(Path.GetFileName(firstFileNoExt));
                            }))
                            {
                                // since we are currently ignoring the date element of the file name, we have to rely on the ordering of the files in the list
                                workingMergeList = workingMergeList.OrderBy(a => a.ExtensionIndex).ToList();
                                // create new file and add smmaller files to it
                                string combinationFile = Path.Combine(_LogUploadPath, firstFileNoExt);
                                if (File.Exists(combinationFile))
                                {
                                    // An existing file of the same name is replaced rather than
                                    // appended to.
                                    File.Delete(combinationFile);
                                }
                                using (FileStream combinationFileStream = File.Create(combinationFile))
                                {
                                    foreach (var file in workingMergeList)
                                    {
                                        if (File.Exists(file.FileName))
                                        {
                                            // A merged file is added to the uploaded record only
                                            // when the upload succeeds. If the upload fails or is
                                            // canceled, it is offered again next time.
                                            _LogFilesMerged.Add(file as LogFile);
                                            _Log.DebugFormat("Adding file: {0}, to the files recorded once uploaded, and combining with: {1}", file.FileName, combinationFile);
                                            // The source is opened for reading only, with
                                            // FileShare.ReadWrite, so it can be read while a log
                                            // appender may still hold it open for writing.
                                            using (var smallerFileStream = new FileStream(file.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                            {
                                                // Pieces are appended in the sorted order, so the
                                                // merged file holds them back to back with no
                                                // separator between them.
                                                smallerFileStream.CopyTo(combinationFileStream);
                                            }
                                        }
                                        else
                                        {
                                            _Log.DebugFormat("File: {0}, no longer exists for concatenation", file.FileName);
                                        }
                                    }
                                    // Reached only when all copies finished without an exception;
                                    // pieces that had vanished are skipped rather than treated as
                                    // errors.
                                    _LogFilesToUpload.Add(combinationFile);
                                }
                            }
                            else
                            {
                                _Log.DebugFormat("log files already condensed: {0}", firstFileNoExt);
                            }
                        }
                    }
                    else
                    {
                        _Log.DebugFormat("file: {0}, no longer exists for some reason", logFile);
                    }
                }
                catch (Exception ex)
                {
                    // An error for one file is logged at debug level, and the next file is then
                    // processed.
                    _Log.Debug(ex);
                }
            }
        }

        private void CleanupLogFileList(List<string> allFileUploadCandidates, LogFileList uploadedLogsRecord)
        {
            // Only candidates that have disappeared since they were listed are dropped from the
            // record; entries for paths that were never candidates stay as they are.
            if (allFileUploadCandidates.Any())
            {
                List<string> filesToDelete = new List<string>();

                foreach (string logFile in allFileUploadCandidates)
                {
                    if (!File.Exists(logFile))
                    {
                        filesToDelete.Add(logFile);
                    }
                }

                if (filesToDelete.Any())
                {
                    foreach (var fileToDelete in filesToDelete)
                    {
                        // Entries are matched by exact path; a vanished path with no entry is
                        // ignored.
                        var removeFile = uploadedLogsRecord.Files.FirstOrDefault(a => a.FileName.Equals(fileToDelete));
                        if (removeFile != null)
                        {
                            try
                            {
                                uploadedLogsRecord.Files.Remove(removeFile);
                                _Log.DebugFormat("remove file: {0}, from record", removeFile);
                            }
                            catch (Exception ex)
                            {
                                _Log.Error(ex);
                            }
                        }
                    }
                }
            }
        }

        private List<string> GetFiles(string path, string baseFilename)
        {
            // The search pattern is the prefix followed by *, so PlayerLog matches names such as
            // PlayerLog.txt and PlayerLog2.txt.
            return new List<string>(Directory.GetFiles(Path.GetFullPath(path), baseFilename + "*"));

        }

        private void EnsurePlayerProfileExists(PlayerRestClient playerClient, string playerName)
        {
            if (NeedRegisterPlayer(playerName))
            {
                LogMessage("Registering player..." + Environment.NewLine);
                PlayerProfile playerProfile = PlayerProfileFromSettings(playerName);
                // The profile the server returns, not the one sent, becomes the stored profile,
                // and it also replaces _ProfileName and _DeploymentId.
                PlayerProfile returnedPlayer = playerClient.PutPlayer(playerName, playerProfile);
                SetPlayerProfile(returnedPlayer);
                // The flag is cleared only once PutPlayer has succeeded, so a failed registration
                // is made again on the next call.
                _DeploymentIdChanged = false;
            }
        }

        private PlayerProfile PlayerProfileFromSettings(string playerName)
        {
            List<ProfileData> profileDataList = new List<ProfileData>();
            var demoProfile = new ProfileData { ProfileName = string.Empty };
            // Sends one device profile with an empty name and the uppercased current deployment
            // id, which after an earlier registration may be a comma-joined list.
            demoProfile.DeploymentId = _DeploymentId.ToUpper();
            profileDataList.Add(demoProfile);

            return new PlayerProfile
            {
                Name = playerName,
                DeviceProfiles = profileDataList,
                PlayerPlatformId = 2
            };
        }

        private bool NeedRegisterPlayer(string playerName)
        {
            // Registration is needed when no profile is held, when the player name differs
            // (case-sensitive), or when the deployment id has changed.
            return (_PlayerProfile == null || _PlayerProfile.Name != playerName || _DeploymentIdChanged);
        }

        private void LogClient_Ready(object sender, EventArgs e)
        {
            LogMessage("Uploading...");
            // Hands over the merged files prepared by FilterUploadCandidates, together with the
            // upload directory.
            _LogClient.UploadFilesAsync(_LogFilesToUpload, _LogUploadPath);
        }

        private void LogClient_Canceled(object sender, EventArgs e)
        {
            LogMessage("Canceled." + Environment.NewLine);
            // Disposing the client and setting it to null lets the next UploadLogs start; the
            // cleanup then deletes the merged files.
            if (_LogClient != null)
            {
                _LogClient.Dispose();
                _LogClient = null;
            }
            CleanOutUploadDirectory();
        }

        private void LogClient_Error(object sender, ZalvaTro.WebServicesShared.ErrorEventArgs e)
        {
            // The error text is logged, and the client is released and the directory cleaned as
            // for a cancel.
            string result = e.Error.Message.Trim();
            LogMessage(result);
            if (_LogClient != null)
            {
                _LogClient.Dispose();
                _LogClient = null;
            }
            CleanOutUploadDirectory();
        }

        private void LogClient_FileUploaded(object sender, EventArgs e)
        {
            LogMessage("Uploaded." + Environment.NewLine);
            var uploadedFiles = Path.Combine(_LogUploadPath, "LogFilesUploadedRecord.xml");
            // The record is reloaded from disk, the merged sources are appended, and the record is
            // saved again.
            LogFileList uploadedLogsRecord = GetRecordOfPreviouslyUploaded(uploadedFiles);
            foreach (var file in _LogFilesMerged)
            {
                uploadedLogsRecord.Files.Add(file);
            }
            uploadedLogsRecord.SaveLogFileList(uploadedFiles);
            if (_LogClient != null)
            {
                _LogClient.Dispose();
                _LogClient = null;
            }
            // The merged files are deleted once the record has been saved, which leaves the
            // directory ready for the next run.
            CleanOutUploadDirectory();
        }

        public void UploadStatus(SignageStatus status)
        {
            // The status host name serves as the player name for registration.
            string playerName = status.HostName;
            // The last write time of the uploaded-logs record is reported as the time logs were
            // last sent. The record is saved before the upload runs and again when it succeeds, so
            // this shows when an upload was last prepared or sent.
            FileInfo uploadedLogsFile = new FileInfo(Path.Combine(Path.Combine(_SystemConfig.RootDirectory, "UploadedLogs"), "LogFilesUploadedRecord.xml"));
            if (uploadedLogsFile.Exists)
            {
                status.WhenLogsLastSent = uploadedLogsFile.LastWriteTime;
            }
            // The settings always report remote mode with log, screenshot and status upload
            // enabled, and they carry the current deployment id.
            string settingsXAml = MiscUtilityFunctions.ToXml(
                new DeploymentSettings()
                {
                    IdRaw = _DeploymentId,
                    IsRemote = true,
                    IsLogUploadEnabled = true,
                    IsScreenshotUploadEnabled = true,
                    IsStatusUploadEnabled = true
                }, true, true);

            string statusXAml = MiscUtilityFunctions.ToXml(status, true, true);

            XmlDocument xmlDoc = new XmlDocument();

            // The children of the serialized status, then those of the settings, are copied under
            // a single SignageStatus root, status first, so the service receives one flat element.
            xmlDoc.LoadXml(string.Format("<{0}></{0}>", "SignageStatus"));

            XmlDocument statusDoc = new XmlDocument();
            XmlDocument settingsDoc = new XmlDocument();

            settingsDoc.LoadXml(settingsXAml);
            statusDoc.LoadXml(statusXAml);

            if (statusDoc.DocumentElement != null)
            {
                foreach (XmlNode childNode in statusDoc.DocumentElement.ChildNodes)
                {
                    XmlNode importedChildNode = xmlDoc.ImportNode(childNode, true);
                    xmlDoc.DocumentElement?.AppendChild(importedChildNode);
                }
            }

            if (settingsDoc.DocumentElement != null)
            {
                foreach (XmlNode childNode in settingsDoc.DocumentElement.ChildNodes)
                {
                    XmlNode importedChildNode = xmlDoc.ImportNode(childNode, true);
                    xmlDoc.DocumentElement?.AppendChild(importedChildNode);
                }
            }

            XmlElement node = xmlDoc.DocumentElement;

            // Authentication, registration and the post itself happen in PostStatus, which logs
            // its errors rather than throwing them.
            PostStatus(playerName, node);
        }

        private void PostStatus(string playerName, XmlElement node)
        {
            // Repeats the ValidateConnection steps inline: a credential test with a five-second
            // timeout, then registration when needed. Every error is logged, and the method
            // returns.
            try
            {
                string company = _SystemConfig.ZalvatroServicesConnectionProperties.Company;
                string username = _SystemConfig.ZalvatroServicesConnectionProperties.Username;
                string password = _SystemConfig.ZalvatroServicesConnectionProperties.Password;

                var authenticationResult = string.Empty;
                try
                {
                    authenticationResult = TestAuthenticateUsername(company, username, password, ZalvatroServicesUrl);
                }
                catch (Exception ex)
                {
                    LogPlayerClientError(ex);
                }
                if (!authenticationResult.Equals("success", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception(String.Format("Failed to Authenticate. Status will not be uploaded." +
                                                      " Company: {0}, Username: {1}, Password Provided: {2}, Url: {3}",
                        company,
                        username,
                        string.IsNullOrEmpty(password) ? "NO" : "YES",
                        ZalvatroServicesUrl));
                }


                PlayerRestClient playerClient = CreatePlayerRestClient(); // always create a new one.
                if (playerClient == null)
                {
                    LogPlayerClientError(new Exception("Trying to upload player status, but playerClient instance is null."));
                    return;
                }
                EnsurePlayerProfileExists(playerClient, playerName);

                string profileName = GetProfileNameForServiceCall();
                // The status is posted only when the stored profile has exactly one device
                // profile; with none or several, nothing is sent and nothing is logged.
                if (profileName != null)
                {
                    LogMessage("Sending request..." + Environment.NewLine);
                    // Uses the public id of the profile stored by the most recent registration.
                    playerClient.PostProfileStatus(_PlayerProfile.PublicId.ToString(), profileName, node);
                    LogMessage("Sent." + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                LogPlayerClientError(ex);
            }
        }

        private string GetProfileNameForServiceCall()
        {
            string profileName = null;
            // For example, a single device profile named Lobby gives Lobby; two profiles, or a
            // null profile, give null.
            if (_PlayerProfile?.DeviceProfiles?.Count == 1)
            {
                profileName = _PlayerProfile.DeviceProfiles[0].ProfileName;
            }
            return profileName;
        }

        public void PostScreenshot(string playerName, Stream stream, string fileNameExtension)
        {
            // Validation tests the credentials and may register the player, so _PlayerProfile is
            // set before its public id is used below.
            if (!ValidateConnection(playerName))
            {
                return;
            }
            try
            {
                GetConnectionProperties(out string username, out string password, out int port);
                // Uses a web API client rather than the REST client, with the same
                // backslash-joined user name and the same port.
                var playerWebApi = new PlayerWebApiClient(ZalvatroServicesUrl, port, username, password);
                playerWebApi.PostScreenshot(stream, fileNameExtension, _PlayerProfile.PublicId);
            }
            catch (Exception ex)
            {
                LogPlayerClientError(ex);
            }
        }

        public string TestAuthenticateUsername(string company, string username, string password, string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                // A blank URL throws before any service is created; the callers in this class
                // catch the exception and log it.
                throw new ArgumentNullException("zalvatroServicesUrl");
            }
            var svc = ClientUtils.CreateFileTransferService(url);
            var originalTimeout = svc.Timeout;
            // The five-second timeout applies only to this test call; the earlier value is
            // restored when the call returns normally.
            svc.Timeout = 5000;
            var result = svc.TestAuthenticateUsername(company, username, password);
            svc.Timeout = originalTimeout;
            return result;
        }
    }
}
