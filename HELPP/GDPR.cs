/*
 * Chooses which of two fixed help page keys to hide, depending on whether a flag file exists in
 * the application's base directory. The shared Inst checks for the file once, on first use, so
 * later changes to the file go unseen through it.
 */
using System;
using System.IO;

namespace HELPP
{
    internal class GDPR
    {
        private static GDPR _inst;

        public static GDPR Inst => _inst ?? (_inst = new GDPR());

        // if SGN file exists - set true
        private bool isGDPRAvailable;

        private string fileNameForGDPRAgreementFlag = "SGN";
        private string guidPageKeyForGDPR = "{86647839-E7C3-47B1-BCC9-D809C5DF121E}";
        private string guidPageKeyForPrivacyNotice = "{AF59FA39-A45B-4EE3-8C4B-6716EA44FB40}";

        public GDPR()
        {
            isGDPRAvailable = File.Exists(AppDomain.CurrentDomain.BaseDirectory + fileNameForGDPRAgreementFlag);
        }

        public string GDPRPageKey()
        {
            return guidPageKeyForGDPR;
        }

        /// <summary>
        /// With no flag file the GDPR page is the one hidden; with the file present, the privacy
        /// notice page is hidden instead.
        /// </summary>
        public string PageKeyToSkipPrivateInformationAgreement()
        {
            if (!isGDPRAvailable)
                return guidPageKeyForGDPR;

            return guidPageKeyForPrivacyNotice;
        }
    }
}
