/*
 * Extends the sample browser parameters with a column filter list and saves the whole object
 * through binary serialization. The filter list is created lazily by the FilterList getter,
 * replaced by GetNewFilterList and dropped by DeleteFilterList. On save, an empty list is written
 * as null and cleared from the object. A save and load therefore turns an empty list into a
 * missing one, which the getter recreates on next access.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Sherpa.DataTierInterface;
using Sherpa.SherpaBSTier;

namespace DraroRel.Data
{
	/// <summary>
	/// Summary description for MonitorBrowserParam.
	/// </summary>
	[Serializable]
	public class MonitorBrowserParam : SampleBrowserParam, ISerializable
    {
        /// <summary>
        /// Version number written under MonitorBrowserVersion when the object is saved.
        /// </summary>
        int mVersion = 1;
        ColFilterList mFilterList;
 
        #region constructors

		public MonitorBrowserParam() : base()
		{
			
		}

        /// <summary>
        /// Deserialization constructor called by the formatter; the base constructor restores all
        /// sample browser fields first, then the filter list is read, and it may come back null.
        /// </summary>
        private MonitorBrowserParam(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
            int ver = (int)info.GetValue("MonitorBrowserVersion", typeof(System.Int32));
            
            mFilterList = (ColFilterList)info.GetValue("FilterList", typeof(ColFilterList));
            
        }
    
        #endregion
        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            base.GetObjectData(info, ctxt);
            
            info.AddValue("MonitorBrowserVersion", mVersion);

            // An absent or empty list is stored as null, and the field is cleared as well, so
            // saving has the side effect of discarding an empty list.
            if (mFilterList != null && mFilterList.Count > 0)
            {
                info.AddValue("FilterList", mFilterList);
            }
            else
            {
                mFilterList = null;
                info.AddValue("FilterList", null);
            }

            
        }

        #region public properties

        /// <summary>
        /// Never returns null: a missing list is created on first access and kept for later calls.
        /// </summary>
        public ColFilterList FilterList
        {
            get 
            {
                if (mFilterList == null)
                {
                    mFilterList = new ColFilterList();
                    
                }
                return mFilterList; 
            }

        }
        #endregion

        public void DeleteFilterList()
        {
            mFilterList = null;
        }
        public ColFilterList GetNewFilterList()
        {
            // Replaces any existing list, so filters added to the previous list are no longer part
            // of this object.
            mFilterList = new ColFilterList();
           return  mFilterList;

        }

        /// <summary>
        /// Serializes this instance, including base-class state through GetObjectData.
        /// Serialization, reflection and other system exceptions are rethrown as one business-tier
        /// exception type, with the original kept as the inner exception.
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
