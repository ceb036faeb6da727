/*
 * Decides whether the program may run, either under a license key or a time-limited trial, and
 * exposes the result through read-only properties. CheckTrialStatus first validates any key stored
 * in UserAppSettings through ValidateLicenseKey. Only if that fails does it look for the trial
 * start date: in the settings, then in two hidden counter files under the system root, and
 * otherwise it starts the trial now. Expiry and DaysLeft are then derived from that start and the
 * fixed trial period. SaveTrialData writes the held start date to a counter file, so it relies on
 * m_TrialStartedOn having been set first, normally by CheckTrialStatus.
 */
namespace Linker.Classes
{
    #region Using

    using System;
    using System.IO;
    using LinkerUtil;
    using LinkerUserSettings;

    #endregion Using

    public class LicenseInfo
    {
        #region Private Memebrs

        /// <summary>
        /// Trial length in days, added to the start date in CheckTrialStatus and not changeable
        /// from outside.
        /// </summary>
        private int m_TrialPeriod = 30;

        /// <summary>
        /// DateTime.MinValue marks a start date not yet known; CheckTrialStatus tests for it to
        /// decide whether to keep searching.
        /// </summary>
        private DateTime m_TrialStartedOn = DateTime.MinValue;

        /// <summary>
        /// Set true either by a validated key or by a running trial; IsTrial tells the two apart.
        /// </summary>
        private bool m_IsValid;

        private bool m_IsTrial;

        private DateTime m_ExpiresOn = DateTime.MinValue;

        /// <summary>
        /// -1 means no expiry is known or the expiry has passed by the margin GetDaysLeft allows; 0
        /// or more counts as usable.
        /// </summary>
        private int m_DaysLeft = -1;

        private string m_LicenseKey = string.Empty;
        private string m_UserName = string.Empty;

        /// <summary>
        /// File path of trial days counter
        /// </summary>
        private string m_TrialCounterFilePath = string.Empty;
        /// <summary>
        /// Second counter file, read as a fallback source and written by SaveTrialData when the
        /// first file already exists.
        /// </summary>
        private string m_TrialCounterFilePath_v3_4 = string.Empty;

        #endregion Private Memebrs

        #region Constructor

        public LicenseInfo() 
        {
            // Both paths sit directly in the expanded %SystemRoot% folder, e.g.
            // C:\Windows\System5.ini when the system root is C:\Windows.
            m_TrialCounterFilePath =
                Path.Combine(Environment.ExpandEnvironmentVariables("%SystemRoot%"), "System5.ini");

            m_TrialCounterFilePath_v3_4 =
                Path.Combine(Environment.ExpandEnvironmentVariables("%SystemRoot%"), "System4.ini");
        }

        #endregion Constructor

        #region Public Properties

        public int TrialPeriod
        {
            get { return m_TrialPeriod; }
        }

        public DateTime TrialStartedOn
        {
            get { return m_TrialStartedOn; }
        }

        public DateTime ExpiresOn
        {
            get { return m_ExpiresOn; }
        }

        public bool IsValid
        {
            get { return m_IsValid; }
        }
        
        public bool IsTrial
        {
            get { return m_IsTrial; }
        }

        public int DaysLeft
        {
            get { return m_DaysLeft; }
        }

        public string LicenseKey
        {
            get { return m_LicenseKey; }
        }

        public string UserName
        {
            get { return m_UserName; }
        }

        #endregion Public Properties

        #region Public Methods

        internal void SaveTrialData()
        {
            // Writes m_TrialStartedOn as the decimal text of DateTime.ToBinary, the form
            // CheckTrialStatus reads back with long.Parse and DateTime.FromBinary; any exception
            // is swallowed, so a failed write returns without notice.
            try
            {
                // The first file is created only when missing; once it exists, the value goes to
                // the second file instead and the first is left as it was.
                if (!File.Exists(this.m_TrialCounterFilePath))
                {
                    using (FileStream stream = new FileStream(this.m_TrialCounterFilePath, FileMode.Create))
                    {
                        using (StreamWriter file = new StreamWriter(stream, System.Text.Encoding.Default))
                        {
                            long counter = m_TrialStartedOn.ToBinary();

                            file.WriteLine(counter.ToString());
                        }
                    }

                    FileInfo fi = new FileInfo(m_TrialCounterFilePath);

                    // Attributes are applied after the writer is closed; CheckTrialStatus resets
                    // them to Normal before opening either file for reading.
                    fi.Attributes =
                        FileAttributes.ReadOnly |
                        FileAttributes.Hidden |
                        FileAttributes.System |
                        FileAttributes.NotContentIndexed;
                }
                else
                {
                    using (FileStream stream = new FileStream(this.m_TrialCounterFilePath_v3_4, FileMode.Create))
                    {
                        using (StreamWriter file = new StreamWriter(stream, System.Text.Encoding.Default))
                        {
                            long counter = m_TrialStartedOn.ToBinary();

                            file.WriteLine(counter.ToString());
                        }
                    }

                    FileInfo fi = new FileInfo(m_TrialCounterFilePath_v3_4);

                    fi.Attributes =
                        FileAttributes.ReadOnly |
                        FileAttributes.Hidden |
                        FileAttributes.System |
                        FileAttributes.NotContentIndexed;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Parse license key
        /// </summary>
        internal bool ValidateLicenseKey(string licenseKey)
        {
            // Turns true only on the fully validated path; every other outcome, exceptions
            // included, returns false.
            bool isValid = false;

            CryptoService cs = null;

            byte[] keyiv = System.Text.Encoding.UTF8.GetBytes("IV_PLACEHOLDER__");

            byte[] key = System.Text.Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_");

            if (!string.IsNullOrEmpty(key.ToString()) && !string.IsNullOrEmpty(keyiv.ToString()) && !string.IsNullOrEmpty(licenseKey))
            {
                try
                {
                    cs = new CryptoService();

                    // Two decryption layers are applied in turn: CryptoService with the key and IV
                    // given here, then ConfigHelper.BlowfishDecrypt on its output.
                    string decryptedMessage =
                        cs.Decrypt(licenseKey, System.Text.Encoding.UTF8.GetString(key), System.Text.Encoding.UTF8.GetString(keyiv));

                    decryptedMessage = ConfigHelper.BlowfishDecrypt(decryptedMessage);

                    if (!string.IsNullOrEmpty(decryptedMessage))
                    {
                        string[] props = decryptedMessage.Split(new char[] { ',' });

                        // The plain text must hold exactly three comma-separated fields; any other
                        // count returns false without changing IsValid or IsTrial.
                        if (props.Length == 3)
                        {
                            // Joins the second and first fields with a hyphen, so fields "A,B,…"
                            // yield "B-A"; it is stored before the date is checked, so a later
                            // failure leaves it assigned.
                            this.m_UserName = props[1] + "-" + props[0];

                            string expirationDate = props[2];

                            // The date field must be six characters read as ddmmyy: characters 0-1
                            // give the day, 2-3 the month, 4-5 the year within 2000-2099.
                            // Non-digit text or an impossible date throws and ends in the empty
                            // catch with false.
                            if (expirationDate.Length == 6)
                            {
                                int day = int.Parse(expirationDate.Substring(0, 2));

                                int month = int.Parse(expirationDate.Substring(2, 2));

                                int year = int.Parse("20" + expirationDate.Substring(4, 2));

                                // The expiry is midnight at the start of that day, which is what
                                // GetDaysLeft measures against.
                                this.m_ExpiresOn = new DateTime(year, month, day);

                                this.m_DaysLeft = GetDaysLeft();

                                // DaysLeft above -1 accepts the key, and on success the key is
                                // saved to the user settings so CheckTrialStatus finds it on the
                                // next start.
                                if (!string.IsNullOrEmpty(this.m_UserName) && this.m_DaysLeft > -1)
                                {
                                    LogManager lmanager = LogManager.GetInstance();

                                    lmanager.SaveTraceLog("License are validated...");

                                    this.m_IsValid = true;

                                    this.m_IsTrial = false;

                                    UserAppSettings ss = UserAppSettings.GetInstance();

                                    ss.LicenseKey = licenseKey;

                                    ss.Save();

                                    isValid = true;
                                }
                                else
                                {
                                    LogManager lmanager = LogManager.GetInstance();

                                    lmanager.SaveTraceLog("License are not validated... Invalid user information or expiration day");

                                    this.m_IsValid = false;

                                    this.m_IsTrial = false;

                                    isValid = false;
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            return isValid;
        }

        /// <summary>
        /// Get number of days left
        /// </summary>
        private int GetDaysLeft()
        {
            // An unset expiry gives -1, the same value as an expired one.
            if (m_ExpiresOn > DateTime.MinValue)
            {
                TimeSpan ts = m_ExpiresOn.Subtract(DateTime.Now);

                // TimeSpan.Days truncates toward zero before 1 is added: 2.5 days ahead gives 3,
                // 0.5 days past gives 1, 1.5 days past gives 0, and -1 appears only once two full
                // days have passed.
                int days = ts.Days + 1;

                return days;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Check status of license (trial or valid license)
        /// </summary>
        internal bool CheckTrialStatus()
        {
            // A stored key is revalidated on every check; ValidateLicenseKey catches its own
            // errors, so this catch only logs failures around that call.
            if (!string.IsNullOrEmpty(UserAppSettings.GetInstance().LicenseKey))
            {
                try
                {
                    this.ValidateLicenseKey(UserAppSettings.GetInstance().LicenseKey);
                }
                catch (Exception ex)
                {
                    LogManager lmanager = LogManager.GetInstance();

                    lmanager.SaveLogException(ex);
                }
            }

            // The trial path runs only when no key validated, so a valid license never touches the
            // trial data.
            if (!m_IsValid) // license key validation is failed
            {
                // The settings value wins over both counter files, which are read only while the
                // start is still MinValue.
                if (UserAppSettings.GetInstance().TrialStartedOn > DateTime.MinValue)
                {
                    this.m_TrialStartedOn =
                        UserAppSettings.GetInstance().TrialStartedOn;
                }

                if (this.m_TrialStartedOn == DateTime.MinValue)
                {
                    if (File.Exists(this.m_TrialCounterFilePath))
                    {
                        try
                        {
                            FileInfo oif = new FileInfo(this.m_TrialCounterFilePath);

                            // Reset to Normal before opening because FileMode.Open requests read
                            // and write access, which a read-only file refuses; the finally blocks
                            // restore the hidden, read-only set whether reading worked or not.
                            oif.Attributes = FileAttributes.Normal;

                            using (FileStream stream = new FileStream(this.m_TrialCounterFilePath, FileMode.Open))
                            {
                                using (StreamReader file = new StreamReader(stream, true)) // enable detectEncodingFromByteOrderMarks
                                {
                                    string c = file.ReadToEnd();

                                    // Text that is not a valid long, or an invalid binary date
                                    // value, throws here and sends control to the fallback read of
                                    // the second file.
                                    this.m_TrialStartedOn = DateTime.FromBinary(long.Parse(c));

                                    // Save trial settings to local setup

                                    UserAppSettings.GetInstance().TrialStartedOn =
                                        this.m_TrialStartedOn;

                                    // Copying the recovered date into the settings means later
                                    // checks stop at the settings test above and skip the files.
                                    UserAppSettings.GetInstance().Save();
                                }
                            }
                        }
                        catch
                        {
                            try
                            {
                                if (File.Exists(this.m_TrialCounterFilePath_v3_4))
                                {
                                    FileInfo oif = new FileInfo(this.m_TrialCounterFilePath_v3_4);

                                    oif.Attributes = FileAttributes.Normal;

                                    using (FileStream stream = new FileStream(this.m_TrialCounterFilePath_v3_4, FileMode.Open))
                                    {
                                        using (StreamReader file = new StreamReader(stream, true)) // enable detectEncodingFromByteOrderMarks
                                        {
                                            string c = file.ReadToEnd();

                                            this.m_TrialStartedOn = DateTime.FromBinary(long.Parse(c));

                                            UserAppSettings.GetInstance().TrialStartedOn =
                                                this.m_TrialStartedOn;

                                            UserAppSettings.GetInstance().Save();
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                            finally
                            {
                                try
                                {
                                    // Runs even when the second file is missing; setting
                                    // attributes on a missing file throws and the empty catch
                                    // absorbs it.
                                    FileInfo fi = new FileInfo(this.m_TrialCounterFilePath_v3_4);

                                    fi.Attributes =
                                        FileAttributes.ReadOnly |
                                        FileAttributes.Hidden |
                                        FileAttributes.System |
                                        FileAttributes.NotContentIndexed;
                                }
                                catch
                                {
                                }
                            }
                        }
                        finally
                        {
                            try
                            {
                                FileInfo fi = new FileInfo(this.m_TrialCounterFilePath);

                                fi.Attributes =
                                    FileAttributes.ReadOnly |
                                    FileAttributes.Hidden |
                                    FileAttributes.System |
                                    FileAttributes.NotContentIndexed;
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        // When only the second file exists it is read the same way; when neither
                        // exists the trial starts now.
                        if (this.m_TrialStartedOn == DateTime.MinValue && File.Exists(this.m_TrialCounterFilePath_v3_4))
                        {
                            try
                            {
                                FileInfo oif = new FileInfo(this.m_TrialCounterFilePath_v3_4);

                                oif.Attributes = FileAttributes.Normal;

                                using (FileStream stream = new FileStream(this.m_TrialCounterFilePath_v3_4, FileMode.Open))
                                {
                                    using (StreamReader file = new StreamReader(stream, true)) // enable detectEncodingFromByteOrderMarks
                                    {
                                        string c = file.ReadToEnd();

                                        this.m_TrialStartedOn = DateTime.FromBinary(long.Parse(c));

                                        UserAppSettings.GetInstance().TrialStartedOn =
                                            this.m_TrialStartedOn;

                                        UserAppSettings.GetInstance().Save();
                                    }
                                }
                            }
                            catch
                            {
                            }
                            finally
                            {
                                try
                                {
                                    FileInfo fi = new FileInfo(this.m_TrialCounterFilePath_v3_4);

                                    fi.Attributes =
                                        FileAttributes.ReadOnly |
                                        FileAttributes.Hidden |
                                        FileAttributes.System |
                                        FileAttributes.NotContentIndexed;
                                }
                                catch 
                                {
                                }
                            }
                        }
                        else
                        {
                            // A fresh start is saved to the settings only; no counter file is
                            // written here, which is left to SaveTrialData.
                            this.m_TrialStartedOn = DateTime.Now;

                            UserAppSettings.GetInstance().TrialStartedOn =
                                this.m_TrialStartedOn;

                            UserAppSettings.GetInstance().Save();
                        }
                    }
                }

                // If no source yielded a start, m_TrialStartedOn is still MinValue and adding 30
                // days gives an expiry far in the past, so DaysLeft is strongly negative and the
                // trial is off. A start just now gives 30 days minus a moment, TimeSpan.Days 29,
                // so DaysLeft 30.
                this.m_ExpiresOn =
                        this.m_TrialStartedOn.AddDays(this.m_TrialPeriod);

                this.m_DaysLeft = GetDaysLeft();

                // -1 or below ends the trial and leaves m_IsValid false; otherwise the program is
                // marked valid and in trial.
                if (this.m_DaysLeft <= -1)
                {
                    LogManager lmanager = LogManager.GetInstance();

                    lmanager.SaveTraceLog("Trial is off...");
                }
                else
                {
                    LogManager lmanager = LogManager.GetInstance();

                    lmanager.SaveTraceLog("Trial is on...");

                    this.m_IsValid = true;

                    this.m_IsTrial = true;
                }
            }

            // True means either a valid key or a running trial, and IsTrial distinguishes them.
            return this.m_IsValid;
        }

        #endregion Public Methods
    }
}
