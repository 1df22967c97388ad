/*
 * Contracts between parts of the program: IConfigFile reads, lists, writes and deletes string
 * values by section and key, IFileTimeUpdateChecker pairs recording a timestamp with asking
 * whether a file changed, and the two GUI interfaces carry GPU updates, license queries and
 * BackgroundWorker completion callbacks.
 */
using common.Custom_enums;
using System.ComponentModel;

namespace common
{
    public interface IConfigFile
    {
        string getValue(string sectionName, string keyName);
		string[] GetKeyNames(string sectionName);
		string[] GetSectionNames();
		void WriteValue(string sectionName, string keyName, string value);
		void DeleteKey(string sectionName, string keyName);
		void DeleteSection(string sectionName);
    }

	public interface IFileTimeUpdateChecker
	{
		void UpdateTimeStamp();
		bool IsFileChanged();
	}

	public interface MainFormsInterface
	{
		string ProgramName { get; }
        void handleRenderingOnGpuChanged();
        void updateGPUs();
        ELicenseStatus getLicenseStatus();
        void activateLicenseNow(string manualActivationKey, bool waitTillDone);
		/// <summary>
		/// Receives the RunWorkerCompletedEventArgs of a BackgroundWorker, whose Error, Cancelled
		/// and Result properties tell how the work ended.
		/// </summary>
		void checkLicensePeriodicBackgroundWorker_RunWorkerCompleted(RunWorkerCompletedEventArgs e);
		string getLastLicenseErrorStr();
		uint getLastLicenseErrorCode();
        void updateLicenseGuiState(ELicenseStatus status);
		void sendFullInfoPeriodicBGWorker_RunWorkerCompleted(RunWorkerCompletedEventArgs e);
		void handleLicenseChangeEvent();
		void setStartActiveTime();
	}

	public interface GuiLogicInterface
	{
		void handleRenderingOnGpuChanged();
		void updateGPUs();
		/// <summary>
		/// Same callback as in MainFormsInterface, with an extra needToSendFullInfo flag.
		/// </summary>
		void checkLicensePeriodicBackgroundWorker_RunWorkerCompleted(RunWorkerCompletedEventArgs e, bool needToSendFullInfo);
		void sendFullInfoPeriodicBGWorker_RunWorkerCompleted(RunWorkerCompletedEventArgs e);
		void handleLicenseChangeEvent();
		void setStartActiveTime();
		bool getIsBelrirelActive();
		bool PopLicenseExpirationMsg(int daysLeft);
		void presentPromotionMsg(string[] msg);
   }
}
