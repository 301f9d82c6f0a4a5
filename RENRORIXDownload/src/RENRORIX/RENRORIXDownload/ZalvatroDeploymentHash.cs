/*
 * Computes a fingerprint of a deployment file that ignores fields removed by a regex, and compares
 * it with a stored value. The file is read as text, matches of RegexExpFilterString are deleted,
 * the result is optionally written to ModifiedDeploymentSaveFile, and it is then encoded with
 * _EncodingType, hashed by ZalvatroMD5 and kept as a hex string in DeploymentMd5. Each calculation
 * overwrites the stored hash, so IsDeploymentSame saves the old value before recalculating.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using static Logging;

namespace RENRORIX.RENRORIXDownload
{
    public class ZalvatroDeploymentHash
    {
        private Encoding _EncodingType;
        private string _CurrentDeploymentHtmlHash = string.Empty;

        /// <summary>
        /// The default removes UniqueId, ParentId, GlobalVersionNumber and CompanyVersionNumber
        /// elements with their contents. The lazy .*? stops at the first closing tag, so each
        /// element is removed separately; Singleline lets a match span line breaks.
        /// </summary>
        private string _RegexExpression = "<UniqueId>.*?</UniqueId>|<ParentId>.*?</ParentId>|<GlobalVersionNumber>.*?</GlobalVersionNumber>|<CompanyVersionNumber>.*?</CompanyVersionNumber>";

        public string ModifiedDeploymentSaveFile { get; set; }

        public string DeploymentMd5
        {
            get
            {
                return _CurrentDeploymentHtmlHash;
            }
        }

        public string RegexExpFilterString
        {
            get
            {
                return _RegexExpression;
            }
            
            set
            {
                _RegexExpression = value;
            }
        }
        #region Deployment Calculate Hash Functions
        public static String CalculateMd5(string pathToDeployment)
        {
            return new ZalvatroDeploymentHash().CalculateDeploymentMd5(pathToDeployment);
        }

        /// <summary>
        /// A missing, empty or unreadable file sets the hash to an empty string; failures are
        /// logged, not thrown.
        /// </summary>
        public string CalculateDeploymentMd5(string pathToDeployment)
        {
            try
            {
                if (!string.IsNullOrEmpty(pathToDeployment) && File.Exists(pathToDeployment))
                {
                    var fi = new FileInfo(pathToDeployment);
                    if (fi.Length > 0)
                    {
                        using (var fsDeploymentHtml = new FileStream(pathToDeployment, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            _CurrentDeploymentHtmlHash = CalculateDeploymentMd5(fsDeploymentHtml);
                        }
                    }
                    else
                    {
                        _CurrentDeploymentHtmlHash = string.Empty;
                    }
                }
                else
                {
                    _CurrentDeploymentHtmlHash = string.Empty;
                }
            }
            catch (Exception e)
            {
                Logger.Error("Could not open deployment file to read hash.", e);
                _CurrentDeploymentHtmlHash = string.Empty;
            }

            return DeploymentMd5;
        }

        public string CalculateDeploymentMd5(FileStream fsDeploymentHtml)
        {
            var modifiedDeployment = RemoveAlwaysChangingFieldsFromFile(fsDeploymentHtml);
            SaveModifiedStringToFile(modifiedDeployment);
            // _EncodingType is assigned while reading, so this line depends on
            // RemoveAlwaysChangingFieldsFromFile having run first.
            var hashDeploymentHtml = CommonShared.ZalvatroMD5.ComputeMD5(_EncodingType.GetBytes(modifiedDeployment));
            _CurrentDeploymentHtmlHash = CommonShared.ZalvatroMD5.ToHexString(hashDeploymentHtml);

            return DeploymentMd5;
        }

        private string RemoveAlwaysChangingFieldsFromFile(FileStream fsDeploymentHtml)
        {
            string objectExpStart;

            // Disposing the StreamReader also closes the caller's FileStream.
            using (var stream = new StreamReader(fsDeploymentHtml))
            {
                _EncodingType = stream.CurrentEncoding;
                objectExpStart = stream.ReadToEnd();
            }

            if (!string.IsNullOrEmpty(objectExpStart))
            {
                return Regex.Replace(objectExpStart, RegexExpFilterString, string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }

            return objectExpStart;
        }

        /// <summary>
        /// Returns true only when the previous and new hashes are both non-empty and equal; the new
        /// hash stays stored. For example, after SetInitialHash(h), IsDeploymentSame(path) compares
        /// h with the file's hash.
        /// </summary>
        public bool IsDeploymentSame(string path)
        {
            var currentHash = DeploymentMd5;
            CalculateDeploymentMd5(path);
            return (IsSameHash(currentHash));
        }

        public bool IsSameHash(string otherHash)
        {
            if (string.IsNullOrEmpty(otherHash) || string.IsNullOrEmpty(DeploymentMd5))
            {
                return (false);
            }

            return (String.Compare(otherHash, DeploymentMd5, StringComparison.Ordinal) == 0);
        }

        public void SetInitialHash(string hash)
        {
            _CurrentDeploymentHtmlHash = hash;
        }

        private void SaveModifiedStringToFile(string modifiedDeployment)
        {
            // Nothing is written unless a save path is set. A write failure propagates, and
            // through the path-based overload it ends as a logged error and an empty hash.
            if (!string.IsNullOrEmpty(ModifiedDeploymentSaveFile))
            {
                File.WriteAllText(ModifiedDeploymentSaveFile, modifiedDeployment);
            }
        }
        #endregion
    }
}
