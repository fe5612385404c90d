/*
 * Holds the settings for one company's automatic backup and stores them as an XML file. The root
 * element AutomaticBackup holds a single Company element, with the name and GUID as attributes and
 * the other settings as child elements. LoadFile and the file constructor read this layout back
 * through the GetNode and GetInnerText helpers, while Save rebuilds the document from scratch. The
 * password is stored encrypted as Base64, with both the key and the IV derived from m_master, so
 * Save and LoadFile must share that array for a round-trip to work. Booleans are stored as yes or
 * no text, and the exist mode as its enum name.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using Sage.Zenvato.Common;

namespace RenriBex
{ 
    /// <summary>
    /// This class is the configuration object for backing up Zenvato data.
    /// </summary>
    public class BackupConfig
    {
        #region Private properties
        /// <summary>
        /// Working XML document. LoadPartial, LoadFile and Save each replace it, and GetNode reads
        /// from it, so the helpers always see whichever document was built or loaded last.
        /// </summary>
        private XmlDocument m_doc;
        private string m_CompanyName;
        private string m_CompanyGuid;
        private string m_DBN;
        private string m_DBNServer;
        private string m_CompanyPath;
        private string m_BackupPath;
        private string m_UserId;
        private string m_Password;
        /// <summary>
        /// Not written to the file. LoadFile copies m_Password into it, and Equals compares it
        /// alongside m_Password.
        /// </summary>
        private string m_PasswordConfirm;
        /// <summary>
        /// Nothing in this class reads, writes, defaults or clones this field, so it stays null
        /// unless a caller sets Suffix.
        /// </summary>
        private string m_Suffix;
        private bool m_IncludeCompanyName;
        private bool m_IncludeArchives;
        private bool m_IncludeAttachments;
        private bool m_LogoutBeforeBackup;
        private BackupExistModeEnum m_BackupExistMode;

        #endregion

        /// <summary>
        /// Each member's ToString value is the exact element or attribute name used in the XML, so
        /// renaming a member changes the file format and stops existing files from being read.
        /// </summary>
        enum AutomaticBackupXMLTags
        {
            AutomaticBackup,
            Company,
            CompanyName,
            CompanyGuid,
            CompanyPath,
            BackupPath,
            UserId,
            Password,
            IncludeCompanyName,
            IncludeArchives,
            IncludeAttachments,
            LogoutBeforeBackup,
            BackupExistMode,
        };

        #region Public properties
        public string CompanyName
        {
            [DebuggerStepThrough]
            get { return m_CompanyName; }
            [DebuggerStepThrough]
            set { m_CompanyName = value; }
        }
        public string CompanyGuid
        {
            [DebuggerStepThrough]
            get { return m_CompanyGuid; }
            [DebuggerStepThrough]
            set { m_CompanyGuid = value; }
        }
        public string DBN
        {
            [DebuggerStepThrough]
            get { return m_DBN; }
            [DebuggerStepThrough]
            set { m_DBN = value; }
        }
        public string DBNServer
        {
            [DebuggerStepThrough]
            get { return m_DBNServer; }
            [DebuggerStepThrough]
            set { m_DBNServer = value; }
        }
        public string CompanyPath
        {
            [DebuggerStepThrough]
            get { return m_CompanyPath; }
            [DebuggerStepThrough]
            set { m_CompanyPath = value; }
        }
        public string BackupPath
        {
            [DebuggerStepThrough]
            get { return m_BackupPath; }
            [DebuggerStepThrough]
            set { m_BackupPath = value; }
        }
        public string UserId
        {
            [DebuggerStepThrough]
            get { return m_UserId; }
            [DebuggerStepThrough]
            set { m_UserId = value; }
        }
        public string Password
        {
            [DebuggerStepThrough]
            get { return m_Password; }
            [DebuggerStepThrough]
            set { m_Password = value; }
        }
        public string PasswordConfirm
        {
            [DebuggerStepThrough]
            get { return m_PasswordConfirm; }
            [DebuggerStepThrough]
            set { m_PasswordConfirm = value; }
        }
        public string Suffix
        {
            [DebuggerStepThrough]
            get { return m_Suffix; }
            [DebuggerStepThrough]
            set { m_Suffix = value; }
        }
        public bool IncludeCompanyName
        {
            [DebuggerStepThrough]
            get { return m_IncludeCompanyName; }
            [DebuggerStepThrough]
            set { m_IncludeCompanyName = value; }
        }
        public bool IncludeArchives
        {
            [DebuggerStepThrough]
            get { return m_IncludeArchives; }
            [DebuggerStepThrough]
            set { m_IncludeArchives = value; }
        }
        public bool IncludeAttachments
        {
            [DebuggerStepThrough]
            get { return m_IncludeAttachments; }
            [DebuggerStepThrough]
            set { m_IncludeAttachments = value; }
        }
        public bool LogoutBeforeBackup
        {
            [DebuggerStepThrough]
            get { return m_LogoutBeforeBackup; }
            [DebuggerStepThrough]
            set { m_LogoutBeforeBackup = value; }
        }
        public BackupExistModeEnum BackupExistMode
        {
            [DebuggerStepThrough]
            get { return m_BackupExistMode; }
            [DebuggerStepThrough]
            set { m_BackupExistMode = value; }
        }
        #endregion

        #region Hashing/Encryption
        /// <summary>
        /// Hashes all of m_master with SHA-256, giving 32 bytes. It is recomputed on every access,
        /// and because m_master never changes, Save and LoadFile get the same key.
        /// </summary>
        private byte[] Key
        {
            get
            {
                SHA256Managed sha = new SHA256Managed();
                return sha.ComputeHash(m_master);
            }
        }
        private byte[] IV
        {
            get
            {
                SHA256Managed sha = new SHA256Managed();
                // Hashes only the first 16 bytes of m_master, so the IV is not the same as the
                // key. Array.Resize then cuts the 32-byte digest down to its first 16 bytes.
                byte[] result = sha.ComputeHash(m_master, 0, 16);
                // return 16 byte array for IV
                Array.Resize<byte>(ref result, 16);
                return result;
            }
        }

        /// <summary>
        /// Source of both Key and IV. Changing any byte means passwords in files saved before the
        /// change no longer decrypt to their original text.
        /// </summary>
        private byte[] m_master = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        #endregion
        #region Constructors
        public BackupConfig()
        {
            // LoadDefaults sets every field except m_doc and m_Suffix, so a new config is usable
            // without any file.
            LoadDefaults();
        }

        public BackupConfig(string configFile)
        {
            // LoadDefaults is not called first, and the result of LoadFile is discarded. When the
            // file exists, DBN and DBNServer are never assigned and stay null.
            LoadFile(configFile);
        }

        /// <summary>
        /// Parses an XML fragment from a string and takes only CompanyPath and UserId from it; all
        /// other fields keep their current values. Malformed XML makes LoadXml throw instead of
        /// returning false, so whenever this method returns, it returns true.
        /// </summary>
        public bool LoadPartial(string partial)
        {
            bool success = true;
            m_doc = new XmlDocument();
            m_doc.LoadXml(partial);
            m_CompanyPath = GetInnerText(AutomaticBackupXMLTags.CompanyPath.ToString());
            // ensure that the company path ends with a backslash
            if (!m_CompanyPath.EndsWith(@"\"))
            {
                // Example: C:\Data becomes C:\Data\. A missing CompanyPath element gives an empty
                // string, which becomes a lone backslash.
                m_CompanyPath = m_CompanyPath + @"\";
            }
            // A missing UserId element gives an empty string, not null.
            m_UserId = GetInnerText(AutomaticBackupXMLTags.UserId.ToString());
            return success;
        }

        // Does a Load-From-File
        public bool LoadFile(string configFileName)
        {
            bool success = true;

            m_doc = new XmlDocument();
            // A missing file is not treated as an error: defaults are loaded instead, and their
            // true result is returned.
            if (File.Exists(configFileName))
            {
                // Malformed XML makes Load throw out of this method.
                m_doc.Load(configFileName);

                // Uses the first Company element anywhere in the document. If there is none,
                // company is null and the next line throws a NullReferenceException; a missing
                // CompanyName or CompanyGuid attribute throws the same way.
                XmlNode company = GetNode(AutomaticBackupXMLTags.Company.ToString());
                m_CompanyName = company.Attributes[AutomaticBackupXMLTags.CompanyName.ToString()].Value;
                m_CompanyGuid = company.Attributes[AutomaticBackupXMLTags.CompanyGuid.ToString()].Value;

                // read company path and ensure it ends with a backslash
                m_CompanyPath = GetInnerText(AutomaticBackupXMLTags.CompanyPath.ToString());
                if (!m_CompanyPath.EndsWith(@"\"))
                {
                    m_CompanyPath = m_CompanyPath + @"\";
                }

                // ensure backup location always ends with a backslash
                m_BackupPath = GetInnerText(AutomaticBackupXMLTags.BackupPath.ToString());
                // Same rule as for the company path: a missing element becomes a single backslash.
                if (!m_BackupPath.EndsWith(@"\"))
                {
                    m_BackupPath = m_BackupPath + @"\";
                }

                m_UserId = GetInnerText(AutomaticBackupXMLTags.UserId.ToString());

                string encryptedB64Password = GetInnerText(AutomaticBackupXMLTags.Password.ToString());
                // An empty or absent Password element means no password, so decryption is skipped.
                // Any non-empty text goes to Encryption with the same derived Key and IV that Save
                // uses.
                if (!string.IsNullOrEmpty(encryptedB64Password))
                {
                    m_Password = (Encryption.DecryptBase64StringWithRijndael(encryptedB64Password, this.Key, this.IV));
                }
                else
                {
                    m_Password = string.Empty;
                }
                // PasswordConfirm is not stored in the file, so it is set to match the password
                // just read.
                m_PasswordConfirm = m_Password;

                // Each flag is true only for the text yes, in any letter case. A missing element
                // or any other text reads as false.
                m_IncludeCompanyName = GetInnerTextAsBool(AutomaticBackupXMLTags.IncludeCompanyName.ToString());
                m_IncludeArchives = GetInnerTextAsBool(AutomaticBackupXMLTags.IncludeArchives.ToString());
                m_IncludeAttachments = GetInnerTextAsBool(AutomaticBackupXMLTags.IncludeAttachments.ToString());
                m_LogoutBeforeBackup = GetInnerTextAsBool(AutomaticBackupXMLTags.LogoutBeforeBackup.ToString());
                // A missing or unrecognised value reads as Stop, not the Rename that LoadDefaults
                // uses.
                m_BackupExistMode = GetInnerTextAsBackupExistMode(AutomaticBackupXMLTags.BackupExistMode.ToString());
            }
            else
            {
                success = LoadDefaults();
            }
            return success;
        }

        /// <summary>
        /// Resets every field except m_doc and m_Suffix. It always returns true, and LoadFile
        /// passes that on as its own result.
        /// </summary>
        private bool LoadDefaults()
        {
            m_CompanyName = string.Empty;
            m_CompanyGuid = string.Empty;
            m_CompanyPath = string.Empty;
            m_BackupPath = string.Empty;
            m_DBN = string.Empty;
            m_DBNServer = string.Empty;
            m_UserId = string.Empty;
            m_Password = string.Empty;
            m_PasswordConfirm = string.Empty;
            m_IncludeCompanyName = true;
            m_IncludeArchives = false;
            m_IncludeAttachments = false;
            m_LogoutBeforeBackup = false;
            m_BackupExistMode = BackupExistModeEnum.Rename;
            return true;
        }

        #endregion

        /// <summary>
        /// Saves the config out with the password encrypted.
        /// </summary>
        public void Save(string configFileName)
        {
            // Builds a new document on each call and discards any loaded one, so any element in a
            // loaded file that this method does not write is absent from the saved file.
            m_doc = new XmlDocument();

            XmlNode nodeDeclaration = m_doc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            m_doc.AppendChild(nodeDeclaration);

            XmlElement nodeRoot = m_doc.CreateElement("", AutomaticBackupXMLTags.AutomaticBackup.ToString(), "");
            m_doc.AppendChild(nodeRoot);

            // All settings live under this single Company element: the name and GUID as
            // attributes, and everything else as child elements appended further down.
            XmlElement nodeCompany = m_doc.CreateElement("", AutomaticBackupXMLTags.Company.ToString(), "");

            XmlAttribute attribute = m_doc.CreateAttribute(AutomaticBackupXMLTags.CompanyName.ToString());
            attribute.Value = CompanyName;
            nodeCompany.Attributes.Append(attribute);

            XmlAttribute attribute2 = m_doc.CreateAttribute(AutomaticBackupXMLTags.CompanyGuid.ToString());
            attribute2.Value = CompanyGuid;
            nodeCompany.Attributes.Append(attribute);
            nodeCompany.Attributes.Append(attribute2);

            string uncPath = null;

            // Make a valid UNC path for the company and backup paths.
            XmlElement nodeCompanyPath = m_doc.CreateElement(AutomaticBackupXMLTags.CompanyPath.ToString());
            // Paths are stored as MakeUNCPath returns them, not as held in the properties; a null
            // path throws there.
            uncPath = MakeUNCPath(CompanyPath);
            XmlText companyPath = m_doc.CreateTextNode(uncPath);
            nodeCompanyPath.AppendChild(companyPath);

            XmlElement nodeBackupPath = m_doc.CreateElement(AutomaticBackupXMLTags.BackupPath.ToString());
            uncPath = MakeUNCPath(BackupPath);
            XmlText backupPath = m_doc.CreateTextNode(uncPath);
            nodeBackupPath.AppendChild(backupPath);

            XmlElement nodeIncludeCompanyName = m_doc.CreateElement(AutomaticBackupXMLTags.IncludeCompanyName.ToString());
            XmlText includeCompanyName = m_doc.CreateTextNode(BoolToString(IncludeCompanyName));
            nodeIncludeCompanyName.AppendChild(includeCompanyName);

            XmlElement nodeIncludeArchives = m_doc.CreateElement(AutomaticBackupXMLTags.IncludeArchives.ToString());
            XmlText includeArchives = m_doc.CreateTextNode(BoolToString(IncludeArchives));
            nodeIncludeArchives.AppendChild(includeArchives);

            XmlElement nodeIncludeAttachments = m_doc.CreateElement(AutomaticBackupXMLTags.IncludeAttachments.ToString());
            XmlText includeAttachments = m_doc.CreateTextNode(BoolToString(IncludeAttachments));
            nodeIncludeAttachments.AppendChild(includeAttachments);

            XmlElement nodeLogoutBeforeBackup = m_doc.CreateElement(AutomaticBackupXMLTags.LogoutBeforeBackup.ToString());
            XmlText logoutBeforeBackup = m_doc.CreateTextNode(BoolToString(LogoutBeforeBackup));
            nodeLogoutBeforeBackup.AppendChild(logoutBeforeBackup);

            XmlElement nodeBackupExistMode = m_doc.CreateElement(AutomaticBackupXMLTags.BackupExistMode.ToString());
            // Writes the member name, for example Overwrite, which GetInnerTextAsBackupExistMode
            // matches without regard to case.
            XmlText backupExistMode = m_doc.CreateTextNode(BackupExistModeEnumToString(BackupExistMode));
            nodeBackupExistMode.AppendChild(backupExistMode);

            XmlElement nodeUserId = m_doc.CreateElement(AutomaticBackupXMLTags.UserId.ToString());
            XmlText userId = m_doc.CreateTextNode(UserId);
            nodeUserId.AppendChild(userId);

            XmlElement nodePassword = m_doc.CreateElement(AutomaticBackupXMLTags.Password.ToString());
            string encryptedB64Password = string.Empty;
            // Encrypted with the same Key and IV that LoadFile uses to decrypt. DBN, DBNServer,
            // Suffix and PasswordConfirm are not written at all.
            encryptedB64Password = Encryption.EncryptStringWithRijndaelToBase64String(this.Password, this.Key, this.IV);
            XmlText password = m_doc.CreateTextNode(encryptedB64Password);
            nodePassword.AppendChild(password);

            // This order fixes the element order in the file. Reading does not depend on it,
            // because GetNode searches by tag name.
            nodeCompany.AppendChild(nodeCompanyPath);
            nodeCompany.AppendChild(nodeBackupPath);
            nodeCompany.AppendChild(nodeIncludeCompanyName);
            nodeCompany.AppendChild(nodeIncludeArchives);
            nodeCompany.AppendChild(nodeIncludeAttachments);
            nodeCompany.AppendChild(nodeLogoutBeforeBackup);
            nodeCompany.AppendChild(nodeBackupExistMode);
            nodeCompany.AppendChild(nodeUserId);
            nodeCompany.AppendChild(nodePassword);
            nodeRoot.AppendChild(nodeCompany);

            // FileMode.Create overwrites an existing file, and FileShare.ReadWrite lets other
            // handles open the file while it is being written.
            FileStream fs = new FileStream(configFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            m_doc.Save(fs);
            fs.Close();
        }

        public BackupConfig Clone()
        {
            // Copies every public setting except Suffix, which stays null in the copy. The default
            // constructor runs LoadDefaults first, and the initializer then overwrites those
            // values.
            return new BackupConfig() { BackupPath = this.BackupPath, BackupExistMode = this.BackupExistMode, CompanyGuid = this.CompanyGuid, CompanyName = this.CompanyName, CompanyPath = this.CompanyPath, DBN = this.DBN, DBNServer = this.DBNServer, IncludeArchives = this.IncludeArchives, IncludeAttachments = this.IncludeAttachments, IncludeCompanyName = this.IncludeCompanyName, LogoutBeforeBackup = this.LogoutBeforeBackup, Password = this.Password, PasswordConfirm = this.PasswordConfirm, UserId = this.UserId };
        }

        /// <summary>
        /// Ensures that the given path is a UNC path.
        /// </summary>
        public static string MakeUNCPath(string pathFilename)
        {
            // Only paths that do not already start with two backslashes are passed to
            // ShareCollection.PathToUnc. A null path throws inside IsUNCPath.
            if (!Sage.Zenvato.Common.Win32.Win32UNC.IsUNCPath(pathFilename))
                pathFilename = ShareCollection.PathToUnc(pathFilename);

            return pathFilename;
        }

        /// <summary>
        /// Determine if specified resource is located on network drive.
        /// </summary>
        public static bool IsOnNetworkDrive(string pathFilename)
        {
            // Takes the root of the path, for example C:\ for C:\Data\Backups, and reports whether
            // that drive's type is Network; the path itself need not exist.
            DirectoryInfo dirInfo = new DirectoryInfo(pathFilename);
            DriveInfo dInfo = new DriveInfo(dirInfo.Root.Name);
            return dInfo.DriveType == DriveType.Network;
        }

        /// <summary>
        /// Compares the saved settings plus PasswordConfirm using ordinal string equality. DBN,
        /// DBNServer and Suffix are not compared, so two configs that differ only there are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            BackupConfig b = obj as BackupConfig;
            if (b == null)
                return false;
            if (
                this.BackupPath == b.BackupPath
                && this.CompanyGuid == b.CompanyGuid
                && this.CompanyName == b.CompanyName
                && this.CompanyPath == b.CompanyPath
                && this.IncludeArchives == b.IncludeArchives
                && this.IncludeAttachments == b.IncludeAttachments
                && this.IncludeCompanyName == b.IncludeCompanyName
                && this.LogoutBeforeBackup == b.LogoutBeforeBackup
                && this.BackupExistMode == b.BackupExistMode
                && this.Password == b.Password
                && this.PasswordConfirm == b.PasswordConfirm
                && this.UserId == b.UserId
                )
                return true;

            return false;
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            // Uses CompanyPath alone, which Equals also compares, so equal configs always hash
            // alike. A null path hashes as an empty string.
            return (this.CompanyPath ?? string.Empty).GetHashCode();
            }

        #region Convenience methods
        /// <summary>
		/// Returns the node specified.  If multiple nodes with this tag name nodes are returned,
		/// the first one is returned.
		/// </summary>
		private XmlNode GetNode(string tagName)
		{
			XmlNode ToReturn = null;
			// GetElementsByTagName searches the whole document at any depth, so a tag is found
			// wherever it sits, and the first match in document order wins.
			XmlNodeList nodes = m_doc.GetElementsByTagName(tagName);
			if(nodes.Count > 0)
			{
				ToReturn = nodes[0];
			}
			return ToReturn;
		}
		 
		/// <summary>
		/// Returns the inner text of the node specified.  If multiple nodes with this tag name nodes are returned,
		/// the first one is returned and converted to a string value.  Empty string is returned otherwise.
		/// </summary>
		private string GetInnerText(string tagName)
		{
			// A missing element gives an empty string instead of null, so callers can use EndsWith
			// and ToUpper on the result without a null check.
			string ToReturn = string.Empty;
            XmlNode node = GetNode(tagName);
			if(node != null)
			{
				ToReturn = node.InnerText;
			}
			return ToReturn;
		}

        private bool GetInnerTextAsBool(string tagName)
        {
            string innerTxt = GetInnerText(tagName);
            bool ToReturn = false;
            // Example: Yes and YES both give true, while true, 1 or an empty string give false.
            if (innerTxt.ToUpper() == "YES")
            {
                ToReturn = true;
            }
            return ToReturn;
        }

        private BackupExistModeEnum GetInnerTextAsBackupExistMode(string tagName)
        {
            // Both sides are upper-cased, so matching ignores case; for example, overwrite maps to
            // Overwrite. The checks are separate ifs rather than else-ifs, but since the names
            // differ, at most one can match.
            string innerTxt = GetInnerText(tagName).ToUpper();
            BackupExistModeEnum ToReturn = BackupExistModeEnum.Stop;

            if (innerTxt == BackupExistModeEnum.Rename.ToString().ToUpper())
            {
                ToReturn = BackupExistModeEnum.Rename;
            }
            if (innerTxt == BackupExistModeEnum.Overwrite.ToString().ToUpper())
            {
                ToReturn = BackupExistModeEnum.Overwrite;
            }
            if (innerTxt == BackupExistModeEnum.Stop.ToString().ToUpper())
            {
                ToReturn = BackupExistModeEnum.Stop;
            }
            return ToReturn;
        }

        private string BackupExistModeEnumToString(BackupExistModeEnum backupExistMode)
        {
            return backupExistMode.ToString();
        }

        private string BoolToString(bool boolean)
        {
            // Produces the yes or no text that GetInnerTextAsBool reads back.
            string ToReturn = string.Empty;
            if (boolean)
            {
                ToReturn = "yes";
            }
            else
            {
                ToReturn = "no";
            }
            return ToReturn;
        }

        #endregion
    }

    /// <summary>
    /// Stored by member name in the BackupExistMode element, so renaming a member changes what is
    /// written and what can be read back.
    /// </summary>
    public enum BackupExistModeEnum
    {
        Rename,
        Overwrite,
        Stop
    };
}
