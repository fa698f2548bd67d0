/*
 * Holds the query settings for browsing samples. These include which sample categories to include,
 * which related data to fetch, and name lists for users, folders, instruments, methods, sequences
 * and elements. It also holds a mode id, an active-state filter, an optional raw sample-id list
 * and date-range settings. It serializes with named keys, writing version 2 and reading either
 * version 1, where three older date fields are converted, or any other version, where the date
 * settings read themselves. InitStartEndDates and InitRefreshStartEndDates copy computed dates
 * into the base StartDate and EndDate, which ElementSQL binds.
 */
using System;
using System.Data;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace DraroRel.Data
{
	/// <summary>
	/// Summary description for SampleBrowserParam.
	/// </summary>
	[Serializable]
	public class SampleBrowserParam : Sherpa.DataTierInterface.BrowserParam, ISerializable
	{
        /// <summary>
        /// Version written under SampleBrowserVersion; the deserializing constructor treats 1 as
        /// the old date format and any other value as the current one.
        /// </summary>
        int mVersion = 2;
		/// <summary>
		/// Sample category flags; all default to included, and all are saved and restored.
		/// </summary>
		bool mUnknowns = true;
		bool mCalStandards = true;
		bool mReslopeStandards = true;
		bool mQCs = true;
		bool mBlanks = true;
		bool mRecoveries = true;
		bool mSpikes = true;
		bool mDuplicates = true;
		bool mRinse = true;
		
		/// <summary>
		/// Flags choosing which related data to fetch; GetAllSampleInfo makes
		/// ElementSQL.GetSessionData use its full column list.
		/// </summary>
		bool mGetElements = true;
		bool mGetRepeats = true;
        bool mGetMethodData = false;
        bool mGetAllSampleInfo = false;

		ArrayList mUserNames;
		ArrayList mFolderNames;
		ArrayList mInstNames;
		ArrayList mMethodNames;
		ArrayList mSequenceNames;
		/// <summary>
		/// The element and deleted-element lists are not saved; deserialization rebuilds them
		/// empty.
		/// </summary>
		ArrayList mElementNames;        
        ArrayList mDelElementNames;

        /// <summary>
        /// Date-range settings; InitStartEndDates derives the base StartDate and EndDate from them.
        /// </summary>
        Sherpa.DataTierInterface.DateTimeParams mDateTimeParams;
        
		public enum ActiveState
		{
			All = 0, 
			Active = 1,
			Deactive = 2
		}


		/// <summary>
		/// Neither id is saved or restored, so a deserialized instance starts again at 4 and 5,
		/// whatever values were set before saving.
		/// </summary>
		int mStdCalibId = 4;
		int mStdReslopeId = 5;

		/// <summary>
		/// The default of -1 maps to "All" in ModeString.
		/// </summary>
		int mModeId = -1;
		/// <summary>
		/// Raw SQL fragment that ElementSQL places after IN; null makes it select by date range
		/// instead. It is not saved, so it is null after loading.
		/// </summary>
		string mManualWhereList;
        ActiveState mActiveState;

		/// <summary>
		/// Every list starts empty rather than null, so a new instance's list properties can be
		/// added to at once.
		/// </summary>
		public SampleBrowserParam() : base()
		{
            mDateTimeParams = new Sherpa.DataTierInterface.DateTimeParams();

            mUserNames = new ArrayList();
            mFolderNames = new ArrayList();
            mInstNames = new ArrayList();
            mMethodNames = new ArrayList();
            mSequenceNames = new ArrayList();
            mElementNames = new ArrayList();
            mDelElementNames = new ArrayList();
        }

		/// <summary>
		/// Values are read by key name; every key read here must be in the stream, or
		/// SerializationInfo throws SerializationException.
		/// </summary>
		protected SampleBrowserParam(SerializationInfo info, StreamingContext ctxt)
			: base(info, ctxt)
		{
            int ver = (int)info.GetValue("SampleBrowserVersion", typeof(System.Int32));
			
			mGetElements = info.GetBoolean("GetElements");
			mGetRepeats = info.GetBoolean("GetRepeats");
			mGetMethodData = info.GetBoolean("GetMethodData");
			mGetAllSampleInfo = info.GetBoolean("GetAllSampleInfo");

			mUnknowns = info.GetBoolean("Unk");
			mCalStandards = info.GetBoolean("CalStd");
			mReslopeStandards = info.GetBoolean("Std");
			mQCs = info.GetBoolean("QC");
			mBlanks = info.GetBoolean("Blank");
			mRecoveries = info.GetBoolean("Rcvry");
			mSpikes = info.GetBoolean("Spike");
			mDuplicates = info.GetBoolean("Dup");
			mRinse = info.GetBoolean("Rinse");
		
			mUserNames = (ArrayList)info.GetValue("UserNames", typeof(System.Collections.ArrayList));
			mFolderNames = (ArrayList)info.GetValue("FolderNames", typeof(System.Collections.ArrayList));
			mInstNames = (ArrayList)info.GetValue("InstNames", typeof(System.Collections.ArrayList));
			mMethodNames = (ArrayList)info.GetValue("MethodNames", typeof(System.Collections.ArrayList));
			mSequenceNames = (ArrayList)info.GetValue("SequenceNames", typeof(System.Collections.ArrayList));

			mModeId = info.GetInt32("ModeId");
			// ActiveState is written as the enum value and read back as an Int32 before being
			// cast, so the numeric values 0 to 2 must stay stable.
			mActiveState =(ActiveState)info.GetInt32("ActiveState");

            // A fresh date-settings object is created, then filled from whichever format the
            // stream carries.
            mDateTimeParams = new Sherpa.DataTierInterface.DateTimeParams();

            // Version 1 streams stored DateSelectType, DaysSelected and WeeksSelected directly;
            // these are passed, with the base dates already restored by the base constructor, to
            // BackwardCompInit.
            if (ver == 1)
            {
                //Read the Sample Monitor browser parameters. (Backward Compatibility)
                string dateSelectType = info.GetString("DateSelectType");

                int daysSelected = info.GetInt32("DaysSelected");
                int weeksSelected = info.GetInt32("WeeksSelected");

                mDateTimeParams.BackwardCompInit(dateSelectType, daysSelected, weeksSelected, base.StartDate, base.EndDate);
            }
            else
            {
                // For any other version, the date settings read their own keys, matching SaveItems
                // in GetObjectData.
                mDateTimeParams.LoadItems(info);
            }

            mElementNames = new ArrayList();
            mDelElementNames = new ArrayList();
		}

		/// <summary>
		/// Key names here must match the constructor's reads exactly; base-class fields are written
		/// first by the base implementation.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			base.GetObjectData(info, ctxt);

            info.AddValue("SampleBrowserVersion", mVersion);
			
			info.AddValue("GetElements", mGetElements);
			info.AddValue("GetRepeats", mGetRepeats);
			info.AddValue("GetMethodData", mGetMethodData);
			info.AddValue("GetAllSampleInfo", mGetAllSampleInfo);

			info.AddValue("Unk", mUnknowns);
			info.AddValue("CalStd", mCalStandards);
			info.AddValue("Std", mReslopeStandards);
			info.AddValue("QC", mQCs);
			info.AddValue("Blank", mBlanks);

			info.AddValue("Rcvry", mRecoveries);
			info.AddValue("Spike", mSpikes);
			info.AddValue("Dup", mDuplicates);
			info.AddValue("Rinse", mRinse);

			info.AddValue("UserNames", mUserNames);
			info.AddValue("FolderNames", mFolderNames);
			info.AddValue("InstNames", mInstNames);
			info.AddValue("MethodNames", mMethodNames);
			info.AddValue("SequenceNames", mSequenceNames);
			
			info.AddValue("ModeId", mModeId);
			info.AddValue("ActiveState", mActiveState);

            // Only the current date format is written, so a version 1 stream becomes version 2 the
            // next time it is saved.
            mDateTimeParams.SaveItems(info);
		}

        #region -- Public Properties --

        public Sherpa.DataTierInterface.DateTimeParams RefDateTimeParams
        {
            get
            {
                return mDateTimeParams;
            }
        }

		public bool Unknowns
		{
			get { return mUnknowns; } 
			set { mUnknowns = value; }
		}

		public bool CalStandards
		{
			get { return mCalStandards; } 
			set { mCalStandards = value; }
		}
		public bool ReslopeStandards
		{
			get { return mReslopeStandards; } 
			set { mReslopeStandards = value; }
		}
		public bool QCs
		{
			get { return mQCs; } 
			set { mQCs = value; }
		}

		public bool Blanks
		{
			get { return mBlanks; } 
			set { mBlanks = value; }
		}
		public bool Recoveries
		{
			get { return mRecoveries; } 
			set { mRecoveries = value; }
		}
		public bool Spikes
		{
			get { return mSpikes; } 
			set { mSpikes = value; }
		}
		public bool Duplicates
		{
			get { return mDuplicates; } 
			set { mDuplicates = value; }
		}

		public bool Rinse
		{
			get { return mRinse; } 
			set { mRinse = value; }
		}

		public bool GetElements
		{
			get { return mGetElements; } 
			set { mGetElements = value; }
		}
		public bool GetRepeats
		{
			get { return mGetRepeats; } 
			set { mGetRepeats = value; }
		}
        public bool GetMethodData
        {
            get { return mGetMethodData; }
            set { mGetMethodData = value; }
        }

        public bool GetAllSampleInfo
        {
            get { return mGetAllSampleInfo; }
            set { mGetAllSampleInfo = value; }
        }

        public ArrayList UserList
        {
            get { return mUserNames; }
            set { mUserNames = value; }
        }
        public ArrayList FolderList
        {
            get { return mFolderNames; }
            set { mFolderNames = value; }
        }
        public ArrayList InstrumentList
        {
            get { return mInstNames; }
            set { mInstNames = value; }
        }
        public ArrayList MethodList
        {
            get { return mMethodNames; }
            set { mMethodNames = value; }
        }
        public ArrayList SequenceList
        {
            get { return mSequenceNames; }
            set { mSequenceNames = value; }
        }
        public ArrayList ElementList
        {
            get { return mElementNames; }
            set { mElementNames = value; }
        }
        public ArrayList DelElementList
        {
            get { return mDelElementNames; }
            set { mDelElementNames = value; }
        }
        public string ManualWhereList
        {
            get { return mManualWhereList; }
            set { mManualWhereList = value; }
        }
        public int StdCalibId
        {
            get { return mStdCalibId; }
            set { mStdCalibId = value; }
        }
		public int StdReslopeId
		{
			get { return mStdReslopeId; }
			set { mStdReslopeId = value; }
		}

		public int ModeId
		{
			get { return mModeId; }
			set { mModeId = value; }
		}

		public string Mode
		{
			get { return ModeString(mModeId); }
		}

		public ActiveState ActiveStateRef
		{
			get { return mActiveState; }
			set { mActiveState = value; }
		}

		/// <summary>
		/// Maps a mode id to display text; -1 and any id outside 0 to 3 give "All", e.g.
		/// ModeString(7) returns "All".
		/// </summary>
		public string ModeString(int modeId)
		{
			string mode;
			switch (modeId)
			{
				case 0:
					mode = "Intensity";
					break;
				case 1:
					mode = "Intensity Ratio";
					break;
				case 2:
					mode = "Stdized Intensity Ratio";
					break;
				case 3:
					mode = "Concentration";
					break;
				case -1:
				default:
					mode = "All";
					break;
			}
			return mode;
		}
		#endregion

        public void InitStartEndDates()
        {
            mDateTimeParams.InitStartEndDate();          
            base.StartDate = mDateTimeParams.StartDate;
            base.EndDate = mDateTimeParams.EndDate;
        }

        /// <summary>
        /// Uses the inherited refresh date settings; the base dates change only when that object
        /// exists and its InitStartEndDate returns true, otherwise the previous range stays.
        /// </summary>
        public void InitRefreshStartEndDates()
        {
            if (RefDateTimeRefreshParams != null)
            {
                if(RefDateTimeRefreshParams.InitStartEndDate())
                {
                    base.StartDate = RefDateTimeRefreshParams.StartDate;
                    base.EndDate = RefDateTimeRefreshParams.EndDate;
                }
            }
        }

        /// <summary>
        /// Serializes through GetObjectData and wraps serialization, reflection and other system
        /// exceptions in one business-tier exception type, with the original kept as the inner
        /// exception.
        /// </summary>
        public override void Save(Stream stream)
        {
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, this);
            }
            catch (SerializationException serEx)
            {
                throw new Topos.ToposExceptions.BSTierException("Failed Saving Session Query params", serEx);
            }
            catch (System.Reflection.TargetInvocationException refEx)
            {
                throw new Topos.ToposExceptions.BSTierException("Failed Saving Session Query params", refEx);
            }
            catch (System.SystemException syEx)
            {
                throw new Topos.ToposExceptions.BSTierException("Failed Saving Session Query Params", syEx);
            }
        }

	}
}
