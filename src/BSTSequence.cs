/*
 * Supplies sequence data to the browser framework through the BSTier base. EstablishProvider
 * creates the provider, EstablishDataTiers pulls five data-tier readers from it, and the
 * setup-params methods create or deserialize the SequenceBrowserParam that every query reads.
 * GetData fills one DataSet with sequences, then optional method data, samples, optional element
 * lines and optional repeats, linking each table to its parent with a named relation.
 * GetBrowserData fills a fresh DataSet with only sequences and methods. The provider must be
 * established before EstablishDataTiers or TestConnection, and setup params must exist before any
 * data call, because the readers and the params are shared fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Windows.Forms;

using Topos;
using Topos.DatabaseTypes;
using Topos.ToposExceptions;
using Topos.TPDataTier;
using Topos.TPDBConnection;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Sherpa.DataTierInterface;

namespace DraroRel.Data
{
	public class BSTSequence : BSTier
	{
		/// <summary>
		/// Set by EstablishProvider and used by both EstablishDataTiers and TestConnection, so
		/// neither works before the provider exists.
		/// </summary>
		private ProviderCydetia mProviderCydetia;

        /// <summary>
        /// Readers for the five tables GetData assembles; they stay null until EstablishDataTiers
        /// runs with a provider present.
        /// </summary>
        private IGetData mIGetDataSequence;
		private IGetData mIGetDataSamples;
		private IGetData mIGetDataElements;
		private IGetData mIGetDataRepeats;
		private IGetData mIGetDataMethod;
		/// <summary>
		/// Shared query parameters, assigned by either EstablishSetupParams overload and passed to
		/// every reader; GetData casts it to SequenceBrowserParam.
		/// </summary>
		private ISetupParams mISetupParams;

		/// <summary>
		/// Deletion and refresh are turned off for this tier, while requery and append stay on.
		/// </summary>
		public BSTSequence()
		{
			mDeleteEnabled = false;
			mRequeryEnable = true;
			mAppendEnable = true;
			mRefreshEnable = false;
		}

		protected override Provider ProviderRef
		{
			get {return mProviderCydetia;}
		}

        protected override void EstablishDataTiers()
		{
			// With no provider the readers are left unset, so later data calls would find null
			// readers.
			if(mProviderCydetia != null)
			{
				mIGetDataSequence = mProviderCydetia.GetSequence();
				mIGetDataMethod = mProviderCydetia.GetSequenceMethodData();
				mIGetDataSamples = mProviderCydetia.GetSequenceSample();
                mIGetDataElements = mProviderCydetia.GetSequenceElements();
                mIGetDataRepeats = mProviderCydetia.GetSequenceRepeats();
			}
		}

        protected override IBSTierSetup InvokeBSTierSetup()
        {
            return new SequenceBrowserDlg(this, mISetupParams);
        }

        protected override ISetupParams EstablishSetupParams()
        {
            mISetupParams = new SequenceBrowserParam();
            return mISetupParams;
        }

        /// <summary>
        /// Restores saved parameters from a binary stream through SetupParamsBinder. Serialization,
        /// invocation and other system failures all come back as a BSTierException, and on success
        /// the result replaces the shared params.
        /// </summary>
        protected override ISetupParams EstablishSetupParams(Stream stream)
        {
            SequenceBrowserParam bp=null;

            try
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new SetupParamsBinder();
                bp = (SequenceBrowserParam)bf.Deserialize(stream);

                if (bp == null)
                    throw new BSTierException("Failed reading Query Parameters");
            }
            catch (SerializationException rEx)
            {
                throw new BSTierException("Failed reading Query Parameters", rEx);
            }
            catch (TargetInvocationException rEx)
            {
                throw new BSTierException("Failed reading Query Parameters", rEx);
            }
            catch (SystemException rEx)
            {
                throw new BSTierException("Failed reading Query Parameters", rEx);
            }

            if (bp != null)
                mISetupParams = bp;

            return mISetupParams;
        }

		protected override void EstablishDepSessionObjects()
		{
		}

		protected override DataSet GetData()
		{
			DataSet dataSet = null;

			// Normal and TemplateLog start from an empty DataSet. AppendGetData and RefreshGetData
			// add to the current mDataSet and fail if there is none. Any other acquisition type is
			// rejected before any query runs.
			if (mAcquisitionType == AcquisitionType.Normal ||
				mAcquisitionType == AcquisitionType.TemplateLog) 
				dataSet = new DataSet();
			else
				if (mAcquisitionType == AcquisitionType.AppendGetData ||
					mAcquisitionType == AcquisitionType.RefreshGetData)
			{
				if (mDataSet != null)
					dataSet = mDataSet;
				else
					throw new BSTierException("Invalid or unsupported Data acquisition request for current Session");
			}
			else
				throw new BSTierException("Invalid or unsupported Data acquisition request for current Session");

			try
			{
                // Sequences load first because each later relation hangs off a table already in
                // the set: Sequences to Method, Sequences to Samples, Samples to ElementLines, and
                // ElementLines to ResultRepeats.
                mIGetDataSequence.GetSessionData(dataSet, mISetupParams);

                SequenceBrowserParam bParam = (SequenceBrowserParam)mISetupParams;

				if (bParam.GetMethodData == true)
				{
					mIGetDataMethod.GetSessionData(dataSet, mISetupParams);
					AddRelation(dataSet, "Sequences", "MethodId", "Method", "Id", "MethodData", false);		
				}

				// Process Results
				mIGetDataSamples.GetSessionData(dataSet, mISetupParams);
				// Samples always load, whatever the flags; the relation joins Sequences.Id to
				// Samples.SequenceId.
				AddRelation(dataSet, "Sequences", "Id", "Samples", "SequenceId", "SequencesSamples", false);

				if (bParam.GetElements == true)
				{
					mIGetDataElements.GetSessionData(dataSet, mISetupParams);
					AddRelation(dataSet, "Samples", "Id", "ElementLines", "SampleId", "SamplesElementLines", false);
				}

				// Repeats use a two-column key, so a repeat row matches the element line with the
				// same SampleId and LineIndex. The ElementLines table it links to is loaded only
				// when GetElements is also true.
				if (bParam.GetRepeats == true)
				{
					mIGetDataRepeats.GetSessionData(dataSet, mISetupParams);
					string[] pKeys = {"SampleId" , "LineIndex"};
                    string[] foreignKeys = { "SampleId", "LineIndex" };
					AddRelation(dataSet, "ElementLines", pKeys, "ResultRepeats", foreignKeys, "ElementLinesResultRepeats");
				}  
			}
			catch (DataTierException dtEx)
			{
				throw new BSTierException("Failed getting Session Data", dtEx);
			}

			return dataSet;
		}

		public override void EstablishProvider(DBConnection dbCon)
		{
			mProviderCydetia = new ProviderCydetia();

			if (mProviderCydetia == null)
				throw new BSTierException("Failed to get a valid database provider");
		}

		/// <summary>
		/// Loads sequences and methods into a new DataSet without adding any relations; it uses the
		/// shared params, so they must be set first.
		/// </summary>
		public override DataSet GetBrowserData()
		{
			DataSet bdataSet = new DataSet();

			try
			{
                mIGetDataSequence.GetBrowserData(bdataSet, mISetupParams);
				mIGetDataMethod.GetBrowserData(bdataSet, mISetupParams);
			}
			catch (DataTierException dtEx)
			{
				throw new BSTierException("Failed getting Browser Data", dtEx);
			}

			return bdataSet;
		}

		/// <summary>
		/// Lists the single provider type this tier works with.
		/// </summary>
		public override ProviderType[] GetProviderList()
		{
			ProviderType[] providers = new ProviderType[1];
			providers[0] = ProviderType.CydetiaProvider;

			return providers;
		}

		/// <summary>
		/// Requires EstablishProvider first. A data-tier failure is rethrown as a BSTierException
		/// that carries only the message.
		/// </summary>
		public override void TestConnection()
		{
			IGenPurpose igp = mProviderCydetia.GetGenPurpose();

			try
			{
				igp.TestConnection();
			}
			catch (DataTierException e)
			{
				throw new BSTierException(e.Message);
			}	
		}
	}
}
