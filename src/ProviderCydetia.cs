/*
 * Hands out data-access objects bound to the provider's current connection, one kind per data
 * area, such as sequences, samples, elements, repeats, method data, user data and instruments.
 * Each connection-based factory returns null when Connection is null. Otherwise it builds a new
 * object on that connection and copies IsCriticalEncryption into its RestrictConnectionErrorMsg.
 * Factories typed as IGetData also store the new object in the shared iGetData field, which each
 * call overwrites.
 */
using System.Data.SqlClient;
using Sherpa.DataTierInterface;
using Topos.TPDataTier;
using Topos.ToposExceptions;
using Sherpa.BSTierInterface;

namespace DraroRel.Data
{
	/// <summary>
	/// Summary description for ProviderCydetia.
	/// </summary>
	public class ProviderCydetia : Topos.TPDataTier.ProviderSQLServer, Topos.TPDataTier.ITopos
	{
		/// <summary>
		/// Holds only the object built by the most recent IGetData factory call; each call replaces
		/// it, so callers must keep their own reference to the object they were given.
		/// </summary>
		IGetData iGetData;
		public ProviderCydetia() : base()
		{
			
		}

		#region  ****************** ITOPOS *******************
		/// <summary>
		/// Callers must handle a null result, which is what every factory in this group returns
		/// whenever Connection is null; a non-null result is a new SequenceSQL on that connection.
		/// </summary>
		public IGetData GetSequence()
		{
			
			if(Connection!=null)
			{
				iGetData =  new SequenceSQL(Connection);
				// Copies the provider's IsCriticalEncryption value into the new object's
				// RestrictConnectionErrorMsg. Every connection-based factory here repeats this
				// step, so a new factory needs it too to match how the others behave.
				iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
				return  iGetData;
			}
		
			return null;
		}

		public IGetData GetSequenceSample()
		{
			if(Connection!=null)
		{
			iGetData =  new SequenceSampleSQL(Connection);
			iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
			return  iGetData;
		 }
			
			return null;
		}
		
		public IGetData GetSample()
		{
			
			if(Connection!=null)
			{
			iGetData =  new SampleSQL(Connection);
			iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
			return  iGetData;
			}
			return null;
		}


		/// <summary>
		/// Unlike the IGetData factories, the monitor object is returned through IGetDataMonitor
		/// and held in a local variable, leaving iGetData as it was.
		/// </summary>
		public IGetDataMonitor GetMonitorSample()
		{
			if(Connection!=null)
			{
				IGetDataMonitor  getDataMonitor =  new MonitorSampleSQL(Connection);
				getDataMonitor.RestrictConnectionErrorMsg = IsCriticalEncryption;
				return  getDataMonitor;
			}
		
			return null;

		}


		public IGetData GetElements()
		{
			
			if(Connection!=null)
			{
			// Returns an ElementSQL, whose GetSessionData and GetBrowserData read ElementLines for
			// the samples selected by a SampleBrowserParam.
			iGetData =  new ElementSQL(Connection);
			iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
			return  iGetData;
			}
			
			return null;
			
		}

		public IGetData GetSequenceElements()
		{
			if(Connection!=null)
			{
			iGetData =  new SequenceElementSQL(Connection);
			iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
			return  iGetData;
			}
			return null;
		}


		public IGetData GetElementSample()
		{
			if(Connection!=null)
			{
			iGetData =  new ElementSampleSQL(Connection);
			iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
			return  iGetData;
			}
			return null;
		}


		public IGetData GetElementElements()
		{
			if(Connection!=null)
			{
			iGetData =  new ElementElementSQL(Connection);
			iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
			return  iGetData;
			}
			return null;
		}

		public IGetData GetLibrary()
		{
			if(Connection!=null)
			{
			iGetData =  new LibrarySQL(Connection);
			iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
			return  iGetData;
			}
			return null;
		}

        /// <summary>
        /// Follows the same pattern: a new UserDataSQL on the current connection with the
        /// encryption flag copied, or null without a connection.
        /// </summary>
        public IGetData GetDataUser()
        {             

            if (Connection != null)
            {
                iGetData = new UserDataSQL(Connection);
                iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
                return iGetData;
            }



            return null;
        }
        

        public IGetData GetSequenceData()
        {
            if (Connection != null)
            {
                iGetData = new SequenceDataSQL(Connection);
                iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
                return iGetData;
            }
            return null;

        }

        public IGetData GetRepeats()
        {
            if (Connection != null)
            {
                iGetData = new RepeatSQL(Connection);
                iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
                return iGetData;
            }
            return null;

        }

        public IGetData GetSequenceRepeats()
        {
            if (Connection != null)
            {
                iGetData = new SequenceRepeatSQL(Connection);
                iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
                return iGetData;
            }
            return null;

        }

        public IGetData GetMethodData()
        {
            if (Connection != null)
            {
                iGetData = new MethodDataSQL(Connection);
                iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
                return iGetData;
            }
            return null;
        }

        public IGetData GetSequenceMethodData()
        {
            if (Connection != null)
            {
                iGetData = new SequenceMethodDataSQL(Connection);
                iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
                return iGetData;
            }
            return null;

        }


        public IGetData GetDataSampleTypeLabels()
        {
            if (Connection != null)
            {
                iGetData = new SampleTypeLabelsSQL(Connection);
                iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
                return iGetData;

            }
            return null;
        }




        public IGetData GetInstrument()
        {
            if (Connection != null)
            {
                iGetData = new InstrumentSQL(Connection);
                iGetData.RestrictConnectionErrorMsg = IsCriticalEncryption;
                return iGetData;
            }
            return null;
        }


		public ICFR21 Get21CFR()
		{
            return null;
        }

		public IJournal GetJournal()
		{
           return null;
        }

		public IUser GetUser()
		{
            return null;
        }

        /// <summary>
        /// Like GetMonitorSample, this returns its object through its own interface and does not
        /// touch iGetData; the null-connection rule and flag copy are the same.
        /// </summary>
        public IGenPurpose GetGenPurpose()
        {
            if (Connection != null)
            {
                IGenPurpose genpurpose = new GenPurposeSQL(Connection);
                genpurpose.RestrictConnectionErrorMsg = IsCriticalEncryption;
                return genpurpose;
            }
            return null;
        }

		#endregion
	}


}
