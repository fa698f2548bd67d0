/*
 * Holds the query settings for the sequence browser: which related tables to load, method names,
 * the date-selection mode with its day and week counts, and an optional manual id list. It
 * serializes through ISerializable, writing its fields under named keys after the base class data
 * and reading them back in the private constructor. Save writes the whole object to a stream with
 * BinaryFormatter and wraps any failure in BSTierException.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Windows.Forms;

using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;
using Topos.DatabaseTypes;
using Topos.ToposExceptions;

namespace DraroRel.Data
{
	[Serializable]
	public class SequenceBrowserParam : BrowserParam, ISerializable
	{
		private bool mGetRepeats;
		/// <summary>
		/// Written under SequenceBrowserVersion on each save.
		/// </summary>
		private int mVersion = 1;
		/// <summary>
		/// Method data, elements and full sample info default to on; repeats default to off.
		/// </summary>
		private bool mGetMethodData = true;
		private bool mGetElements = true;
		private bool mGetAllSampleInfo = true;
		private ArrayList mMethodNames;
		private string mDateSelectType;
		private int mDaysSelected;
		private int mWeeksSelected;
        string mManualWhereList;

		/// <summary>
		/// Defaults select today, with one day and one week, and an empty method list.
		/// </summary>
		public SequenceBrowserParam()
		{
			mDateSelectType = "TodaySelect";
			mDaysSelected = 1;
			mWeeksSelected = 1;
			mMethodNames = new ArrayList();
		}

		// Deserialization constructor
		private SequenceBrowserParam (SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
		{
		    // Keys must match those written in GetObjectData; a missing key makes
		    // SerializationInfo throw.
		    int version = (int)info.GetValue("SequenceBrowserVersion", typeof(int));

		    mGetMethodData = info.GetBoolean("GetMethodData");
			mGetElements = info.GetBoolean("GetElements");
			mGetRepeats = info.GetBoolean("GetRepeats");
			mGetAllSampleInfo = info.GetBoolean("GetAllSampleInfo");
			mMethodNames = (ArrayList)info.GetValue("MethodNames", typeof(ArrayList));	
			mDateSelectType = info.GetString("DateSelectType");
			mDaysSelected = info.GetInt32("DaysSelected");
			mWeeksSelected = info.GetInt32("WeeksSelected");		
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			base.GetObjectData(info, ctxt);

			info.AddValue("SequenceBrowserVersion", mVersion);
			info.AddValue("GetMethodData", mGetMethodData);
			info.AddValue("GetElements", mGetElements);
			info.AddValue("GetRepeats", mGetRepeats);
			info.AddValue("GetAllSampleInfo", mGetAllSampleInfo);
			info.AddValue("MethodNames", mMethodNames);	
			info.AddValue("DateSelectType", mDateSelectType);
			info.AddValue("DaysSelected", mDaysSelected);		
			info.AddValue("WeeksSelected", mWeeksSelected);		
		}

		public string DateSelectType
		{
			get{return mDateSelectType;}
			set{mDateSelectType = value;}
		}

		public int DaysSelected
		{
			get{return mDaysSelected;}
			set{mDaysSelected = value;}
		}

		public int WeeksSelected
		{
			get{return mWeeksSelected;}
			set{mWeeksSelected = value;}
		}

		public bool GetElements
		{
			get{return(mGetElements);}
			set{mGetElements = value;}
		}

		public bool GetRepeats
		{
			get{return(mGetRepeats);}
			set{mGetRepeats = value;}
		}

		public bool GetMethodData
		{
			get{return(mGetMethodData);}
			set{mGetMethodData = value;}
		}

		public bool GetAllSampleInfo
		{
			get{return(mGetAllSampleInfo);}
			set{mGetAllSampleInfo = value;}
		}

		public ArrayList MethodList
		{
			get{return(mMethodNames);}
			set{mMethodNames = value;}
		}

        /// <summary>
        /// When set, readers append this text after IN in place of the date-range subquery, so it
        /// must be a complete parenthesised list such as (3, 7).
        /// </summary>
        public string ManualWhereList
        {
            get {return(mManualWhereList); }
            set { mManualWhereList = value; }
        }

		/// <summary>
		/// Save and EstablishSetupParams(Stream) form a round trip; reading back goes through the
		/// private constructor above.
		/// </summary>
		public override void Save(Stream stream)
		{
			try
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(stream, this);
			}
			catch (SerializationException rEx)
			{
				throw new BSTierException("Failed Saving Session Query params", rEx);
			}
			catch (TargetInvocationException rEx)
			{
				throw new BSTierException("Failed Saving Session Query params", rEx);
			}
			catch (SystemException rEx)
			{
				throw new BSTierException("Failed Saving Session Query Params", rEx);
			}
		}
	}
}
