// Stand-in for the host application's framework: the setup-parameter and data-tier interfaces,
// the browser parameters and the date choice that they share.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace Sherpa.BSTierInterface
{
    public interface ISetupParams
    {
        void Save(Stream stream);
    }

    public interface IBSTierSetup
    {
        DialogResult ShowDialog();
    }

    public interface IMonitorBrowser
    {
        void MonitorSaveBrParams(DataSet dataSet);
    }
}

namespace Sherpa.DataTierInterface
{
    using Sherpa.BSTierInterface;

    public interface IGetData
    {
        void GetBrowserData(DataSet dataSet, ISetupParams brParam);
        void GetSessionData(DataSet dataSet, ISetupParams brParam);
        bool RestrictConnectionErrorMsg { get; set; }
    }

    [Serializable]
    public class ColFilterList : ArrayList
    {
    }

    /// <summary>
    /// Parameters that every browser shares: the date window, the chosen ids and the refresh state.
    /// </summary>
    [Serializable]
    public abstract class BrowserParam : ISetupParams, ISerializable
    {
        private DateTime mStartDate;
        private DateTime mEndDate;
        private ArrayList mSampleIDs;
        private bool mIsRefreshNewSamplesState;
        private DateTimeParams mDateTimeRefreshParams;

        protected BrowserParam()
        {
            DateTimeParams today = new DateTimeParams();
            today.InitStartEndDate();
            mStartDate = today.StartDate;
            mEndDate = today.EndDate;
            mSampleIDs = new ArrayList();
        }

        protected BrowserParam(SerializationInfo info, StreamingContext ctxt)
        {
            mStartDate = info.GetDateTime("StartDate");
            mEndDate = info.GetDateTime("EndDate");
            mSampleIDs = (ArrayList)info.GetValue("SampleIDs", typeof(ArrayList));
            mIsRefreshNewSamplesState = info.GetBoolean("IsRefreshNewSamplesState");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("StartDate", mStartDate);
            info.AddValue("EndDate", mEndDate);
            info.AddValue("SampleIDs", mSampleIDs);
            info.AddValue("IsRefreshNewSamplesState", mIsRefreshNewSamplesState);
        }

        public abstract void Save(Stream stream);

        public DateTime StartDate
        {
            get { return mStartDate; }
            set { mStartDate = value; }
        }

        public DateTime EndDate
        {
            get { return mEndDate; }
            set { mEndDate = value; }
        }

        public ArrayList SampleIDs
        {
            get { return mSampleIDs; }
            set { mSampleIDs = value; }
        }

        public bool IsRefreshNewSamplesState
        {
            get { return mIsRefreshNewSamplesState; }
            set { mIsRefreshNewSamplesState = value; }
        }

        /// <summary>The date window of a refresh; null keeps the session's own dates.</summary>
        public DateTimeParams RefDateTimeRefreshParams
        {
            get { return mDateTimeRefreshParams; }
            set { mDateTimeRefreshParams = value; }
        }
    }

    /// <summary>
    /// A date choice: today, the last N days, the last N weeks, or a from/to range.
    /// </summary>
    public class DateTimeParams
    {
        public const string TodaySelect = "TodaySelect";
        public const string DaysSelect = "DaysSelect";
        public const string WeeksSelect = "WeeksSelect";
        public const string RangeSelect = "RangeSelect";

        private string mDateSelectType = TodaySelect;
        private int mDaysSelected = 1;
        private int mWeeksSelected = 1;
        private DateTime mFromDate = DateTime.Today;
        private DateTime mToDate = DateTime.Today;
        private DateTime mStartDate;
        private DateTime mEndDate;

        public string DateSelectType
        {
            get { return mDateSelectType; }
            set { mDateSelectType = value; }
        }

        public int DaysSelected
        {
            get { return mDaysSelected; }
            set { mDaysSelected = value; }
        }

        public int WeeksSelected
        {
            get { return mWeeksSelected; }
            set { mWeeksSelected = value; }
        }

        public DateTime FromDate
        {
            get { return mFromDate; }
            set { mFromDate = value; }
        }

        public DateTime ToDate
        {
            get { return mToDate; }
            set { mToDate = value; }
        }

        public DateTime StartDate
        {
            get { return mStartDate; }
        }

        public DateTime EndDate
        {
            get { return mEndDate; }
        }

        /// <summary>Works out StartDate and EndDate from the choice; false for an unknown choice.</summary>
        public bool InitStartEndDate()
        {
            DateTime start;
            DateTime end = DateTime.Today;
            switch (mDateSelectType)
            {
                case TodaySelect:
                    start = DateTime.Today;
                    break;
                case DaysSelect:
                    start = DateTime.Today.AddDays(-mDaysSelected);
                    break;
                case WeeksSelect:
                    start = DateTime.Today.AddDays(-7 * mWeeksSelected);
                    break;
                case RangeSelect:
                    start = mFromDate.Date;
                    end = mToDate.Date;
                    break;
                default:
                    return false;
            }
            mStartDate = start;
            mEndDate = end.AddDays(1).AddSeconds(-1);
            return true;
        }

        /// <summary>Takes the date choice of a version-1 browser parameter.</summary>
        public void BackwardCompInit(string dateSelectType, int daysSelected, int weeksSelected, DateTime startDate, DateTime endDate)
        {
            mDateSelectType = dateSelectType;
            mDaysSelected = daysSelected;
            mWeeksSelected = weeksSelected;
            mFromDate = startDate;
            mToDate = endDate;
            InitStartEndDate();
        }

        public void LoadItems(SerializationInfo info)
        {
            mDateSelectType = info.GetString("DateSelectType");
            mDaysSelected = info.GetInt32("DaysSelected");
            mWeeksSelected = info.GetInt32("WeeksSelected");
            mFromDate = info.GetDateTime("FromDate");
            mToDate = info.GetDateTime("ToDate");
            InitStartEndDate();
        }

        public void SaveItems(SerializationInfo info)
        {
            info.AddValue("DateSelectType", mDateSelectType);
            info.AddValue("DaysSelected", mDaysSelected);
            info.AddValue("WeeksSelected", mWeeksSelected);
            info.AddValue("FromDate", mFromDate);
            info.AddValue("ToDate", mToDate);
        }
    }
}
