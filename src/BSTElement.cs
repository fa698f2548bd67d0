/*
 * Builds an element-line view for a sample browser. It loads samples and element lines through
 * data interfaces taken from one provider, copies sample details into each line row, and derives a
 * table with one row per distinct line. GetData drives the sequence: it creates an empty
 * ElementsUnique table, loads Samples, then prepares and loads ElementLines. BuildTables keys and
 * fills the lines, a relation ties unique lines to their lines, Samples is dropped, listed
 * elements are filtered out and lines are numbered. Every query reads the shared mISetupParams,
 * and GetRefreshData reruns GetData for only the samples found since the baseline kept in
 * mResfreshLastID's counterpart mRefreshLastID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;

using Topos.ToposExceptions;

using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Sherpa.DataTierInterface;
using Topos.TPDataTier;

using Topos.DatabaseTypes;

using Topos.TPDBConnection;


namespace DraroRel.Data
{
	public class BSTElement : BSTier
	{
		// Data Provider
		private ProviderCydetia mProviderCydetia;

		// Get Data interface
		private IGetData mIGetDataSample = null;
		/// <summary>
		/// Like mIGetDataSample above, each of these interfaces stays null until EstablishDataTiers
		/// fills it, so a query that runs before then fails with a NullReferenceException.
		/// </summary>
		private IGetData mIGetDataElements = null;
		private IGetData mIGetDataRepeats = null;
		private IGetData mIGetDataMethod = null;
		private IGetData mIGetDataLibrary = null;
		private IGetData mIGetDataUser = null;
		private IGetData mIGetDataInstrument = null;
		private IGetData mIGetDataSequenceData = null;
		private IGetData mIGetDataSampleTypeLabels = null;

		// Setup interfaces
		private ISetupParams mISetupParams = null;

		/// <summary>
		/// GetRefreshData reads this column from the refreshed sample rows to build the SampleIDs
		/// list.
		/// </summary>
		protected string mIdColName = "Id";
		/// <summary>
		/// Highest monitor row ID recorded so far; -1 means there is no baseline yet, and the first
		/// new-samples refresh only records one and returns null. Example: with 120 stored and a
		/// monitor reading of 125, the range between them is fetched and this becomes 125.
		/// </summary>
		protected int mRefreshLastID = -1;

		/// <summary>
		/// Sets the base-class capability flags: rows cannot be deleted, while requery and refresh
		/// are allowed. mAppendEnable keeps the base-class value, and GetData has no append path.
		/// </summary>
		public BSTElement()
		{
			mDeleteEnabled = false;
			mRequeryEnable = true;
			mRefreshEnable = true;
		}
	
		//*******************************************************************
		protected override Provider ProviderRef
		{
			// Gives the base class the provider created in EstablishProvider; it is null before
			// that call.
			get { return mProviderCydetia; }
		}

		//*******************************************************************
		private void BuildTables(DataSet dataSet)
		{
			// Expects Samples, ElementLines and ElementsUnique in dataSet. Each ElementLines row
			// whose LineKey is still 0 gets a hash key and a copy of its sample's fields. If the
			// key is new, the row also gets a matching ElementsUnique row. Rows with a nonzero key
			// are skipped entirely, so a second call only touches lines added since.
			int lineKey;
			string wavelength;
			string strElem;
			string strOrder;
			string strDupNum;
			string key;
      
			DataTable dtLines = dataSet.Tables["ElementLines"];
			DataTable dtlinesUnique = dataSet.Tables["ElementsUnique"];
			DataTable dtSamples = dataSet.Tables["Samples"];
			// One shared placeholder object is stored as every hashIndex value; only the keys
			// matter.
			object value = new object();
			// Holds, as strings, each LineKey already written to ElementsUnique, so a line
			// repeated across many samples yields a single unique row.
			Hashtable hashIndex = new Hashtable();

			// Add LineKey Column to elementLines Table   
			if(!dtLines.Columns.Contains("LineKey"))
			{
				DataColumn col = new DataColumn();
				col.DataType = System.Type.GetType("System.Int32");
				col.AllowDBNull = false;
				col.ColumnName = "LineKey";
				col.DefaultValue = 0;	// don't worry abouyt any existing key columns;  they will be replaced
				dtLines.Columns.Add(col);
			}

			// Column positions are looked up once so the row loop indexes by number; a missing
			// column gives -1, and using it inside the try below throws and is wrapped.
			int intLineKeyColNum = dtLines.Columns.IndexOf("LineKey");
			int elemNameColNum = dtLines.Columns.IndexOf("ElemName");
			int elemSymbolColNum = dtLines.Columns.IndexOf("ElemSymbol");
			int wavelengthColNum = dtLines.Columns.IndexOf("Wavelength");
			int orderColNum = dtLines.Columns.IndexOf("Order");
			int dupNumColNum = dtLines.Columns.IndexOf("DuplicateNum");
			int sampleNameColNum = dtLines.Columns.IndexOf("SampleName");
			int acquireDateColNum = dtLines.Columns.IndexOf("AcquireDate");
			int methodColNum = dtLines.Columns.IndexOf("Method");
			int methodRevColNum = dtLines.Columns.IndexOf("MethodRev");
			int sequenceColNum = dtLines.Columns.IndexOf("Sequence");
			int userNameColNum = dtLines.Columns.IndexOf("UserName");
			int sampleWeightColNum = dtLines.Columns.IndexOf("SampleWeight");
			int sampleFactorColNum = dtLines.Columns.IndexOf("SampleFactor");
			int sampleIdColNum = dtLines.Columns.IndexOf("SampleId");

			// Samples names three copied fields differently: SequenceName feeds Sequence,
			// CorrectionFactor feeds SampleFactor, and Id matches the line's SampleId.
			int samplesIdColNum = dtSamples.Columns.IndexOf("Id");
			int sampleNameColNum2 = dtSamples.Columns.IndexOf("SampleName");
			int acquireDateColNum2 = dtSamples.Columns.IndexOf("AcquireDate");
			int methodColNum2 = dtSamples.Columns.IndexOf("Method");
			int methodRevColNum2 = dtSamples.Columns.IndexOf("MethodRev");
			int sequenceColNum2 = dtSamples.Columns.IndexOf("SequenceName");
			int userNameColNum2 = dtSamples.Columns.IndexOf("UserName");
			int sampleWeightColNum2 = dtSamples.Columns.IndexOf("SampleWeight");
			int sampleFactorColNum2 = dtSamples.Columns.IndexOf("CorrectionFactor");

			// set the Samples table primary key, which is Id, then the AcceptChanges method will index
			// and speed up table row look-ups.
			dtSamples.PrimaryKey = new System.Data.DataColumn[] { dtSamples.Columns[samplesIdColNum] };
      
			// Map ElementsUniqueLines Colums to ko existing columns
			int linesUKeyColNum = dtlinesUnique.Columns.IndexOf("LineKey");
			int elemNameUColNum = dtlinesUnique.Columns.IndexOf("ElemName");
			int elemSymbolUColNum = dtlinesUnique.Columns.IndexOf("ElemSymbol");
			int wavelengthUColNum = dtlinesUnique.Columns.IndexOf("Wavelength");
			int orderUColNum = dtlinesUnique.Columns.IndexOf("Order");
			int dupNumUColNum = dtlinesUnique.Columns.IndexOf("DuplicateNum");
      

			// Any SystemException while keying or copying is rethrown as a BSTierException.
			// Examples are a SampleId with no Samples row, where Find returns null and the next
			// read throws, or a DBNull cast to int.
			try {
				foreach (DataRow drLine in dtLines.Rows)
				{
					// The int cast matches the Int32 type and 0 default this method gives LineKey
					// when it creates the column.
					if( (int)drLine[intLineKeyColNum] == 0 )	// ignore any existing key values
					{
						strElem = drLine[elemSymbolColNum].ToString();
						wavelength = drLine[wavelengthColNum].ToString();
						strOrder = drLine[orderColNum].ToString();
						strDupNum = drLine[dupNumColNum].ToString();

						// create a unique key value made up of the lines elemental symbol, wavelength, order, and the repeat number
            
						key = strElem.PadRight(3, '-')
							+ wavelength.PadRight(8, '-')
							+ strOrder.PadRight(3, '-')
							+ strDupNum.PadRight(2, '-');

						// Example: symbol Cu, wavelength 324.754, order 1 and repeat 1 give
						// "Cu-324.754-1--1-", and the string's hash becomes the LineKey. PadRight
						// never truncates, so a longer part simply lengthens the key. Lines that
						// share all four parts get the same key and therefore one unique row.
						lineKey = key.GetHashCode();

						drLine[intLineKeyColNum] = lineKey;

						// SampleName is duplicated in Elementlines so the table can be easily printed out in the GUI
						DataRow samplerow = dtSamples.Rows.Find((int)drLine[sampleIdColNum]);
						// These copies keep the sample data with each line, because GetData
						// removes the Samples table after this method runs.
						drLine[sampleNameColNum] = samplerow[sampleNameColNum2].ToString();
						drLine[acquireDateColNum] = samplerow[acquireDateColNum2];
						drLine[methodColNum] = samplerow[methodColNum2];
						drLine[methodRevColNum] = samplerow[methodRevColNum2];
						drLine[sequenceColNum] = samplerow[sequenceColNum2];
						drLine[userNameColNum] = samplerow[userNameColNum2];
						drLine[sampleWeightColNum] = samplerow[sampleWeightColNum2];
						drLine[sampleFactorColNum] = samplerow[sampleFactorColNum2];

						// Check for duplicate keys (elemental symbol, wavelength, order, and repeat number)
						string strKey = lineKey.ToString();
						// Only the first line with a given key creates the ElementsUnique row, so
						// its name, wavelength and order come from that first line.
						if(!hashIndex.ContainsKey(strKey))
						{
							hashIndex.Add(strKey,value);

							DataRow drLineUnique = dtlinesUnique.NewRow();

							// add to ElementsUniqueLines
							drLineUnique[linesUKeyColNum] = lineKey;
							drLineUnique[elemNameUColNum] = drLine[elemNameColNum].ToString();
							drLineUnique[elemSymbolUColNum] = drLine[elemSymbolColNum].ToString();
							drLineUnique[wavelengthUColNum] = drLine[wavelengthColNum].ToString();
							drLineUnique[orderUColNum] = drLine[orderColNum].ToString();
							drLineUnique[dupNumUColNum] = drLine[dupNumColNum].ToString();
							dtlinesUnique.Rows.Add(drLineUnique);
						}
					}
				} 
			} catch ( SystemException e ) {
				throw new BSTierException("Failed to build the Unique Elements Table", e);
			}
		}

		/// <summary>
		/// Defines the ElementsUnique schema in a fixed order, with ElemName as column 0, which
		/// FilterElements relies on when it compares by position. Every column rejects DBNull, so
		/// BuildTables must set each one. LineKey defaults to 0 like its ElementLines counterpart.
		/// </summary>
		private void CreateElementUniqueTbl(DataTable dt) 
		{ 
			DataColumn col;

			col = new DataColumn();
			col.DataType = System.Type.GetType("System.String");
			col.AllowDBNull = false;
			col.ColumnName = "ElemName";
			dt.Columns.Add(col);

			col = new DataColumn();
			col.DataType = System.Type.GetType("System.String");
			col.AllowDBNull = false;
			col.ColumnName = "ElemSymbol";
			dt.Columns.Add(col);

			col = new DataColumn();
			col.DataType = System.Type.GetType("System.String");
			col.AllowDBNull = false;
			col.ColumnName = "Wavelength";
			dt.Columns.Add(col);

			col = new DataColumn();
			col.DataType = System.Type.GetType("System.String");
			col.AllowDBNull = false;
			col.ColumnName = "Order";
			dt.Columns.Add(col);

			col = new DataColumn();
			col.DataType = System.Type.GetType("System.Int32");
			col.AllowDBNull = false;
			col.ColumnName = "DuplicateNum";
			dt.Columns.Add(col);

			col = new DataColumn();
			col.DataType = System.Type.GetType("System.Int32");
			col.AllowDBNull = false;
			col.ColumnName = "LineKey";
			col.DefaultValue = 0;
			dt.Columns.Add(col);
		}

		/// <summary>
		/// Numbers the ElementLines rows under each ElementsUnique row 1, 2, 3 and so on, in the
		/// order the ElementUniqueLines relation returns them, and writes the numbers into Num. The
		/// method needs that relation, so GetData calls it after AddRelation. An error for one
		/// unique row is swallowed, and numbering goes on with the next row.
		/// </summary>
		private void AddSampleNumbers(DataSet ds)
		{
			DataTable tbl = ds.Tables["ElementLines"];
			int numCol = tbl.Columns.IndexOf("Num");
			DataRow[] childRows;
			int cnt;

			foreach(DataRow drParent in ds.Tables["ElementsUnique"].Rows)
			{
				try
				{
					cnt = 1;
					childRows = drParent.GetChildRows("ElementUniqueLines");
					foreach (DataRow dr in childRows)
					{
						dr[numCol] = cnt++;
					}
				}
				catch(Exception) { }
			}
		}

		/// <summary>
		/// Removes ElementsUnique rows whose ElemName, column 0, appears in DelElementList; an
		/// empty list returns at once. The loop runs backward because Delete on a row still in the
		/// Added state takes it out of the collection at once, which would shift later indexes.
		/// AcceptChanges then removes the rows that were only marked deleted. ElementLines rows are
		/// left as they are here.
		/// </summary>
		private void FilterElements(DataSet ds, SampleBrowserParam smplBrwParam)
		{
			ArrayList delElementList = smplBrwParam.DelElementList;
			if (delElementList.Count == 0)
				return;
			int eleNameCol = 0;
			DataTable elementsUqTable = ds.Tables["ElementsUnique"];
			for (int i = elementsUqTable.Rows.Count - 1; i >= 0; i--)
			{
				if (delElementList.Contains(elementsUqTable.Rows[i].ItemArray.GetValue(eleNameCol)))
				{
					elementsUqTable.Rows[i].Delete();
				}
			}
			ds.Tables["ElementsUnique"].AcceptChanges();
		}

		//*******************************************************************
		protected override void EstablishDataTiers()
		{
			// Works only after EstablishProvider has set the provider; otherwise every interface
			// stays null. This class asks for GetElementSample and GetElementElements, where
			// BSTSample uses GetSample and GetElements.
			if(mProviderCydetia != null)
			{
        mIGetDataSample = mProviderCydetia.GetElementSample();
				mIGetDataElements = mProviderCydetia.GetElementElements();
				mIGetDataRepeats = mProviderCydetia.GetRepeats();
				mIGetDataMethod = mProviderCydetia.GetMethodData();
				mIGetDataLibrary = mProviderCydetia.GetLibrary();
				mIGetDataUser = mProviderCydetia.GetDataUser();
				mIGetDataInstrument = mProviderCydetia.GetInstrument();
				mIGetDataSequenceData = mProviderCydetia.GetSequenceData();
				mIGetDataSampleTypeLabels = mProviderCydetia.GetDataSampleTypeLabels();
			}
		}

		//*******************************************************************
		protected override IBSTierSetup InvokeBSTierSetup()
		{
			IBSTierSetup dlgSetup;
			// Queries the sample type labels before the dialog is built; finally disposes the
			// result whether or not the query succeeds. A DataTierException stops here, before any
			// dialog exists, and is rethrown with guidance to check the active connection.
			DataSet labelDs = new DataSet();
			try
			{
				mIGetDataSampleTypeLabels.GetBrowserData(labelDs, mISetupParams);
			}
			catch (DataTierException ex)
			{
				throw new BSTierException("Failed getting Sample Types for Browser Data", "Go to 'Client Connections' on the Tools menu and make sure the active connection is valid.  Click on 'Additional Details' below for more specific information", ex);
			}
			finally
			{
				labelDs.Dispose();
				labelDs = null;
			}

			// The dialog receives this tier and the shared mISetupParams instance itself, not a
			// copy.
			dlgSetup = new SampleBrowserDlg(this, mISetupParams);
			// need to call this for the AcquireSessionEx method to work
            ((SampleBrowserDlg)dlgSetup).DisableOptionsTab();

			return dlgSetup;
		}
		//*******************************************************************
		protected override ISetupParams EstablishSetupParams()
		{
			// Starts a default parameter set and stores it as the shared instance that later
			// queries read.
			mISetupParams = new SampleBrowserParam();
			return mISetupParams;
		}

		//*******************************************************************
		protected override ISetupParams EstablishSetupParams(Stream stream)
		{
			// Reads a saved SampleBrowserParam with BinaryFormatter, using SetupParamsBinder as
			// its binder. Serialization errors, TargetInvocationException from the deserialized
			// type and other system errors, such as an InvalidCastException for a different stored
			// type, are all rethrown as BSTierException. mISetupParams is replaced only when
			// reading succeeds.
			SampleBrowserParam sampleBrwParam = null;
			try 
			{
				BinaryFormatter bFormatter = new BinaryFormatter();
				bFormatter.Binder = new SetupParamsBinder();
				sampleBrwParam = (SampleBrowserParam)bFormatter.Deserialize(stream);
				if(sampleBrwParam == null)
					throw new BSTierException("Failed reading Query Parameters");
			}
			catch (SerializationException ex)
			{
				throw new BSTierException("Failed reading Query Parameters", ex);
			}
			catch (TargetInvocationException ex)
			{ 
				throw new BSTierException("Failed reading Query Parameters", ex);
			}
			catch (SystemException ex)
			{
				throw new BSTierException("Failed reading Query Parameters", ex);
			}
			
			if(sampleBrwParam != null)
				mISetupParams = sampleBrwParam;
			return mISetupParams;
		}

		//*******************************************************************
		protected override void EstablishDepSessionObjects()
		{
			
		}

		//*******************************************************************
		protected override DataSet GetData() 
		{
			DataSet dSet = null;
			// Only Normal, TemplateLog and ResultsData requests are served, each with a brand-new
			// DataSet; refresh and append types are rejected here.
			if(mAcquisitionType == AcquisitionType.Normal || 
				mAcquisitionType == AcquisitionType.TemplateLog || 
				mAcquisitionType == AcquisitionType.ResultsData)
			{
				dSet = new DataSet();
			}
			else
			{
				throw new BSTierException("Invalid or unsupported Data acquisition request for current Session");
			}

      
			try
			{
				DataTable dt;

				SampleBrowserParam sampleBrwParam = (SampleBrowserParam)mISetupParams;

				// ElementsUnique is created empty before any query, so CreateElementUniqueTbl
				// fixes its column order. With GetElements off, it stays empty and Samples remains
				// in the result.
				dt = new DataTable("ElementsUnique");
				CreateElementUniqueTbl(dt);
				dSet.Tables.Add(dt);

				// Loads the Samples table that BuildTables reads later.
				mIGetDataSample.GetSessionData(dSet, mISetupParams);

        if (sampleBrwParam.GetElements)
				{
					// ElementLines is created before the elements query so the columns added below
					// already exist when BuildTables copies sample fields into them. Num stays
					// empty until AddSampleNumbers fills it.
					dSet.Tables.Add("ElementLines");
					
					DataColumn col;

          // Add some columns from the Samples table to ElementLines. This useful 
          // because to do a datagrid of elementLines, Excel needs all tables must contain the 
          // specified column. 
          col = new DataColumn();
					col.DataType = System.Type.GetType("System.String");
					col.AllowDBNull = true;
					col.ColumnName = "SampleName";
					dSet.Tables["ElementLines"].Columns.Add(col);

					col = new DataColumn();
					col.DataType = System.Type.GetType("System.DateTime");
					col.AllowDBNull = true;
					col.ColumnName = "AcquireDate";
					dSet.Tables["ElementLines"].Columns.Add(col);

					col = new DataColumn();
					col.DataType = System.Type.GetType("System.String");
					col.AllowDBNull = true;
					col.ColumnName = "Method";
					dSet.Tables["ElementLines"].Columns.Add(col);

					col = new DataColumn();
					col.DataType = System.Type.GetType("System.Int32");
					col.AllowDBNull = true;
					col.ColumnName = "MethodRev";
					dSet.Tables["ElementLines"].Columns.Add(col);

					col = new DataColumn();
					col.DataType = System.Type.GetType("System.String");
					col.AllowDBNull = true;
					col.ColumnName = "Sequence";
					dSet.Tables["ElementLines"].Columns.Add(col);

					col = new DataColumn();
					col.DataType = System.Type.GetType("System.String");
					col.AllowDBNull = true;
					col.ColumnName = "UserName";
					dSet.Tables["ElementLines"].Columns.Add(col);


					col = new DataColumn();
					col.DataType = System.Type.GetType("System.Double");
					col.AllowDBNull = true;
					col.ColumnName = "SampleWeight";
					dSet.Tables["ElementLines"].Columns.Add(col);
					
					col = new DataColumn();
					col.DataType = System.Type.GetType("System.Double");
					col.AllowDBNull = true;
					col.ColumnName = "SampleFactor";
					dSet.Tables["ElementLines"].Columns.Add(col);

					col = new DataColumn();
					col.DataType = System.Type.GetType("System.Int32");
					col.AllowDBNull = true;
					col.ColumnName = "Num";
					dSet.Tables["ElementLines"].Columns.Add(col);

					// BuildTables must run before the relation below, because the relation matches
					// on LineKey values that BuildTables writes.
					mIGetDataElements.GetSessionData(dSet, mISetupParams);

					BuildTables(dSet);

					// create relation for ElementsUniqueLines ==> ElementsLines
					AddRelation(dSet, "ElementsUnique", "LineKey", "ElementLines", "LineKey", "ElementUniqueLines", false);

					// Create a relation beteen ElementLines and Samples and then remove it since it is no longer
					// needed and cannot be part of the BSTier dataset; a flattening of the data.
					AddRelation(dSet, "ElementLines", "SampleId","Samples", "Id", "SamplesElementLines", false);
					// The relation is removed before the table because a DataSet will not remove a
					// table that still takes part in a relation.
					dSet.Relations.Remove("SamplesElementLines");

					// remove Samples table since it is not needed any further.  It's data also appears in
					// the ElementLines table that was built above.  This should save memory space.
					dSet.Tables.Remove("Samples");
					
					// Filtering runs after the relation is created and before numbering, so
					// removed unique lines are never numbered.
					FilterElements(dSet, sampleBrwParam);
					AddSampleNumbers(dSet);
				}

				// In new-samples refresh mode, the last monitor row becomes the baseline for
				// GetRefreshData; ResultsData requests leave the baseline unchanged.
				if (sampleBrwParam.IsRefreshNewSamplesState && mAcquisitionType != AcquisitionType.ResultsData)
				{
					DataTable dataTable = new DataTable();
					IGetDataMonitor monitor = mProviderCydetia.GetMonitorSample();
					mRefreshLastID = monitor.GetLastRow(dataTable, mISetupParams);
				}
			}
			catch (DataTierException de)
			{ 				
				throw new BSTierException("Failed getting Session Data", de);
			}

			return dSet;
		}


		//*******************************************************************
		protected override DataSet GetRefreshData()
		{
			DataTable dt = null;
			// Finds samples added since the last refresh and reruns GetData for just those. It
			// returns null when no params exist, when a first new-samples call only records a
			// baseline, or when no new sample rows turn up.
			IGetDataMonitor monitor = mProviderCydetia.GetMonitorSample();

			if(mISetupParams != null)
			{
				SampleBrowserParam sampleBrwParam = (SampleBrowserParam)mISetupParams;

				if (!sampleBrwParam.IsRefreshNewSamplesState)
				{
					// In date-based mode, the params get refresh start and end dates, and the
					// browser query then supplies the Samples rows to reload.
					sampleBrwParam.InitRefreshStartEndDates();
					DataSet ds = GetBrowserData();
					dt = ds.Tables["Samples"];
				}
				else
				{
					if (mRefreshLastID == -1)
					{
						DataTable dataTable = new DataTable();
						mRefreshLastID = monitor.GetLastRow(dataTable, mISetupParams);
						return null;
					}
					else
					{
						dt = new DataTable();
						DataTable dataTable = new DataTable();
						int lastID = monitor.GetLastRow(dataTable, mISetupParams);
						// The baseline moves only when the range query returned rows, so an empty
						// fetch retries the same range next time. Example: a stored 120 and a last
						// row of 120 skip the fetch, leaving dt empty and the result null.
						if (lastID > mRefreshLastID)
						{
							int rows = monitor.GetDataRowRange(dt, mISetupParams, mRefreshLastID, lastID);
							if (rows > 0)
							{
								mRefreshLastID = lastID;
							}
						}
					}
				}

				if (dt != null && dt.Rows.Count > 0)
				{
					// The IDs are written onto the shared params object, where GetData reads them
					// and where they remain afterwards.
					sampleBrwParam.SampleIDs = AddInUtils.BuildSampleIDList(dt, mIdColName);
					if (sampleBrwParam.SampleIDs != null && sampleBrwParam.SampleIDs.Count > 0)
					{
						return GetData();
					}
				}
			}

			return null;
		}

		//*******************************************************************
		public override void EstablishProvider(DBConnection dbCon)
		{
			// Creates the provider without using dbCon; EstablishDataTiers must run after this to
			// obtain the data interfaces.
			mProviderCydetia = new ProviderCydetia();
			if(mProviderCydetia == null)
			{
				throw new BSTierException("Failed to get a valid database provider");
			}
		}

		//*******************************************************************
		public override DataSet GetBrowserData()
		{
			// Fills one DataSet from seven data interfaces in a fixed order. A DataTierException
			// from any of them drops the partly filled set and is rethrown wrapped.
			DataSet dSet = new DataSet();

			try
			{
				mIGetDataSample.GetBrowserData(dSet, mISetupParams);
				mIGetDataLibrary.GetBrowserData(dSet, mISetupParams);
				mIGetDataUser.GetBrowserData(dSet, mISetupParams);
				mIGetDataInstrument.GetBrowserData(dSet, mISetupParams);
				mIGetDataMethod.GetBrowserData(dSet, mISetupParams);
				mIGetDataSequenceData.GetBrowserData(dSet, mISetupParams);
                // must be the last table since large amount of data and parameters applied in order
                mIGetDataElements.GetBrowserData(dSet, mISetupParams);
			}
			catch (DataTierException ex)
			{
				throw new BSTierException("Failed getting Browser Data", ex);
			}

			return dSet;
		}

		//*******************************************************************
		public override ProviderType[] GetProviderList()
		{
			// Oracle is the only provider type offered.
			ProviderType[] providerTypes = new ProviderType[1];
			providerTypes[0] = ProviderType.tpORACLE;
			return providerTypes;                
		}

		//*******************************************************************
		public override void TestConnection()
		{
			// The rethrown BSTierException carries only the data tier's message, not the original
			// exception.
			IGenPurpose genPurpose = mProviderCydetia.GetGenPurpose();
			try
			{
				genPurpose.TestConnection();
			}
			catch (DataTierException e)
			{
				throw new BSTierException(e.Message);
			}
		}
	}
}
