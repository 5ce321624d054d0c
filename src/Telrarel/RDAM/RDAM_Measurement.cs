using System;
using System.Collections.Generic;
using System.Collections;

namespace Telrarel.RDAM
{
	/// <summary>
	/// A measurement of the RDAM file.
	/// This class stores general information and pointers to function sets.
	/// All functions are accessed via RDAM_Function::RDAM_FunctionSet(stored as pointers).
	/// </summary>
	public class RDAM_Measurement
	{
		/// <summary>
		/// reference
		/// </summary>
		internal RDAMfileDataAccess rdam;
		internal RDAM_MeasurementAccess caller;

		public static bool DebugHeader = false;
		public static bool DebugScan = false;

		/////////////
		// Members //
		/////////////

		/// <summary>
		/// Getter: RDAM_MesHeader class for querying metadata about this measurement.
		/// </summary>
		public RDAM_MesHeader Header { get; internal set; }
		/// <summary>
		/// Getter: Processed data of this measurement.
		/// </summary>
		public RDAM_Scan DataProc { get; internal set; }

		/// <summary>
		/// Getter: the last-accessed function in this measurement.
		/// funcSet is a fake "node list", which remembers its last-accessed position.
		/// </summary>
		[Obsolete("Should use Functions[numFunc]")]
		public RDAM_Function Function { get { return funcSet.GetCurrent(); } }

		/// <summary>
		/// Getter: return all functions in ascending function number order
		/// </summary>
		public IEnumerable<RDAM_Function> GetEachFunction { get { return funcSet.GetNext(); } }

		/// <summary>
		/// Getter: The count of function in this measurement.
		/// </summary>
		[Obsolete("Should use Functions.Count")]
		public int FunctionCount { get { return funcSet.Count; } }

		public RDAM_FunctionCollection Functions { get; private set; }

		internal RDAM_FunctionSet funcSet;

		/// <summary>
		/// Getter: Index of this measurement in the owner file
		/// </summary>
		public int CurrentMeasurementNdx { get; private set; }

		/// <summary>
		/// Getter: Original filename of the measurement
		/// </summary>
		public String OriginalFile { get { return Header.OriginalFile; } }

		/// <summary>
		/// constructor: Create measurement without data
		/// </summary>
		public RDAM_Measurement()
		{
			// A measurement built this way has no file behind it: rdam and caller stay null, and
			// the index is -1. Methods that go through rdam or caller will therefore throw a
			// NullReferenceException on such an object.
			Header = new RDAM_MesHeader(this); ;
			DataProc = null;
			funcSet = new RDAM_FunctionSet();
			Functions = new RDAM_FunctionCollection(funcSet);
			CurrentMeasurementNdx = -1;
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="mAcc">RDAM_MeasurementAccess at the begining of an measurement section of the RDAM file </param>
		public RDAM_Measurement(RDAM_MeasurementAccess mAcc)
		{
			// Building from a measurement access is only allowed when reading. Create mode is
			// refused before any field is set.
			if (mAcc.IsCreate)
				throw new Exception("RDAM_Measuement constructor with RDAMfileDataAccess should be called in ReadOnly mode");

			caller = mAcc;
			rdam = caller.rdam;
			CurrentMeasurementNdx = caller.CurrentMeasurmentNdx;

			if (DebugHeader) Console.WriteLine("Curr Addr Bfr FHS.Read: {0}", caller.rdam.Position);
			// Header must exist before FHS.Read, because the read fills header members through
			// this instance.
			Header = new RDAM_MesHeader(this);
			caller.FHS.Read(this); // this = holder of FM Header members
			if (DebugHeader) Console.WriteLine("Curr Addr Aft FHS.Read: {0}", caller.rdam.Position);

			if (DebugHeader)
			{
				Console.WriteLine("RDAM_Measurement constructor from RDAMfileDataAccess");
				Header.DumpHeader();
			}

			// The function set is built from this measurement only after the header has been read,
			// so it is created from a fully read header.
			funcSet = new RDAM_FunctionSet(this);
			Functions = new RDAM_FunctionCollection(funcSet);
			// The processed data held in PDS, or null when the measurement has none.
			DataProc = WholeProc_Sel();
		}

		/// <summary>
		/// Getter: Name or path for the sample
		/// </summary>
		public String SampleName { get { return Header.SampleName; } }

		/// <summary>
		/// Getter: ID of the sample
		/// </summary>
		public String SampleID { get { return Header.SampleID; } }

		/// <summary>
		/// Getter: Position of the vial in the tray
		/// </summary>
		public String VialPosition { get { return Header.VialPosition; } }
		/// <summary>
		/// Getter: Position of the well in the plate
		/// </summary>
		public String PlatePosition { get { return Header.PlatePosition; } }
		/// <summary>
		/// Getter: Barcode of the plate
		/// </summary>
		public String PlateCode { get { return Header.PlateCode; } }
		/// <summary>
		/// Getter: Position of the rack in the tray
		/// </summary>
		public String RackPosition { get { return Header.RackPosition; } }
		/// <summary>
		/// Getter: Barcode of the rack
		/// </summary>
		public String RackCode { get { return Header.RackCode; } }
		/// <summary>
		/// Getter: Name of the acquisition method
		/// </summary>
		public String AcquisitionMethod { get { return Header.AcquisitionMethod; } }
		/// <summary>
		/// Getter: Name of the processing method
		/// </summary>
		public String ProcessMethod { get { return Header.ProcessMethod; } }
		/// <summary>
		/// Getter: Name of the tray
		/// </summary>
		public String TrayName { get { return Header.TrayName; } }
		/// <summary>
		/// Getter: Name of the instrument
		/// </summary>
		public String InstrumentName { get { return Header.InstrumentName; } }
		/// <summary>
		/// Getter: Name of the instrument manufacturer
		/// </summary>
		public String InstrumentMaker { get { return Header.InstrumentMaker; } }
		/// <summary>
		/// Getter: Operator name registered for the measurement.
		/// </summary>
		public String MeasurementOperator { get { return Header.MeasurementOperator; } }
		/// <summary>
		/// Getter: Date of the measurement.
		/// </summary>
		public String MeasurementDate { get { return Header.MeasurementDate; } }
		/// <summary>
		/// Getter: The name of the operator who created the measurement
		/// </summary>
		public String MeasurementCreatedOperator { get { return Header.MeasurementCreatedOperator; } }
		/// <summary>
		/// Getter: The date when the measurement was created
		/// </summary>
		public String MeasurementCreatedDate { get { return Header.MeasurementCreatedDate; } }
		/// <summary>
		/// Getter: The name of the operator who last modified the measurement
		/// </summary>
		public String MeasurementModifiedOperator { get { return Header.MeasurementModifiedOperator; } }
		/// <summary>
		/// Getter: The date when the measurement was last modified
		/// </summary>
		public String MeasurementModifiedDate { get { return Header.MeasurementModifiedDate; } }

		/////////////
		// Methods //
		/////////////

		/// <summary>
		/// return all the function numbers as a List
		/// </summary>
		/// <returns>List of function numbers</returns>
		public List<int> ListFunctionNos()
		{
			return funcSet.ListFunctionNos();
		}

		/// <summary>
		/// return all the function types as a List
		/// </summary>
		/// <returns>List of function types</returns>
		public List<RDAM_FUNC_TYPE> ListFunctionTypes()
		{
			return funcSet.ListFunctionTypes();
		}

		/// <summary>
		/// get the n-th function from this measurement
		/// </summary>
		/// <param name="n">index of the function starting from 1</param>
		/// <returns>The n-th function.</returns>
		public RDAM_Function GetFunction(int n)
		{
			return funcSet.GetByIndex(n);
		}

		/// <summary>
		/// Returns current function pointer, or null if currently not pointing to any function.
		/// </summary>
		public RDAM_Function GetFunction()
		{
			return funcSet.GetCurrent(); // current pointer in funcSet
		}

		/// <summary>
		/// add a function to this measurement
		/// </summary>
		public void AddFunction(RDAM_FunctionElem fnc)
		{
			funcSet.Add(fnc);
		}

		/// <summary>
		/// return the sample name
		/// </summary>
		public String GetSampleName()
		{
			return SampleName;
		}


		//
		// Convenient accessors from this measurement to the sample index in Rdam
		//

		/// <summary>
		/// Get all transitions (q1 & q3), may return an empty list if no MRM transition is in this measurement.
		/// Use it to determine if this measurement has any MRM transition and which transition does each function correspond to.
		/// </summary>
		/// <returns>List of transitions. Array length is always 2. q1 goes first then q3.</returns>
		public List<double[]> ListTransitions()
		{
			return rdam.mrmSampleIndex.ListTransitions(CurrentMeasurementNdx);
		}
		/// <summary>
		/// Get all compounds, may return an empty list if no MRM transition is in this measurement.
		/// Use it to determine if this measurement has any MRM transition and which compound does each function correspond to.
		/// </summary>
		/// <returns>List of compound ids. they are in the same order as in ListTransitions.</returns>
		public List<String> ListCompounds()
		{
			return rdam.mrmSampleIndex.ListCompounds(CurrentMeasurementNdx);
		}
		/// <summary>
		/// Find an MRM function number by a couple of transition q1-q3.
		/// In MRM, GetFunction(int) and this function can be combined to retrieve the transition or chromatogram.
		/// Each function is guaranteed to have unique q1-q3 setting within a measurement.
		/// </summary>
		/// <param name="q1">transition q1</param>
		/// <param name="q3">transition q3</param>
		/// <returns>function number</returns>
		public List<int> GetMRMFunctionNos(double q1, double q3)
		{
			return rdam.mrmSampleIndex.GetFuncNos(CurrentMeasurementNdx, q1, q3);
		}
		/// <summary>
		/// find an MRM function number by a compound id registered in sampleinfo.mrmtransitions.
		/// In MRM, GetFunction(int) and this function can be combined to retrieve the transition or chromatogram.
		/// Each function is guaranteed to have unique q1-q3 setting within a measurement.
		/// </summary>
		/// <param name="compound">compound id registered in sampleInfo.mrmtransitions</param>
		/// <returns>function number</returns>
		public List<int> GetMRMFunctionNos(String compound)
		{
			return rdam.mrmSampleIndex.GetFuncNos(CurrentMeasurementNdx, compound);
		}
		/// <summary>
		/// Find a transition by MRM function number.
		/// If nothing found, an empty array will be returned. the array length is always 2.
		/// </summary>
		/// <param name="functionNo">MRM function number</param>
		/// <returns>the transition double[q1, q3], or empty array.</returns>
		public double[] GetTransition(int functionNo)
		{
			return rdam.mrmSampleIndex.Transition(CurrentMeasurementNdx, functionNo);
		}
		/// <summary>
		/// Find a compound by MRM function number.
		/// If nothing found, an empty string will be returned
		/// </summary>
		/// <param name="functionNo">MRM function number</param>
		/// <returns>compound name or an empty string.</returns>
		public String GetCompound(int functionNo)
		{
			return rdam.mrmSampleIndex.CompoundID(CurrentMeasurementNdx, functionNo);
		}

		/////////////////////////////////////////////////////////////////////////////////
		// new interface for retrieving traces
		/////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Get a total ion chromatogram from an MS/SIM-ALL function.
		/// If you want to specify the polarity, use another overload instead.
		/// </summary>
		/// <param name="funcNo">function number of the MS function</param>
		/// <returns>List of pairs containing (RT[min], intensity) in the ascending retention time order. null if funcNo does not exist.</returns>
		public List<double[]> Get_TIC(int funcNo)
		{
			return Get_TIC(funcNo, MsPolarity.NC);
		}
		/// <summary>
		/// Get a total ion chromatogram from an MS/SIM-ALL function.
		/// Spectra in the output may be centroid.
		/// </summary>
		/// <param name="funcNo">function number of the MS function</param>
		/// <param name="polarity">MsPolarity</param>
		/// <returns>List of pairs containing (RT[min], intensity) in the ascending retention time order. null if funcNo does not exist.</returns>
		public List<double[]> Get_TIC(int funcNo, MsPolarity polarity)
		{
			// Each trace accessor returns null for an unknown function number instead of throwing.
			// The lookup runs twice, once to test and once to call.
			if (funcSet.GetByFuncNo(funcNo) == null) return null;
			return funcSet.GetByFuncNo(funcNo).Get_TIC(polarity);
		}
		/// <summary>
		///  Get a base peak chromatogram from an MS/SIM-ALL function.
		/// If you want to get specific polarity, use another overload instead.
		/// </summary>
		/// <param name="funcNo">function number of the MS function</param>
		/// <returns>List of pairs containing (RT[min], intensity) in the ascending retention time order. null if funcNo does not exist.</returns>
		public List<double[]> Get_BPC(int funcNo)
		{
			return Get_BPC(funcNo, MsPolarity.NC);
		}
		/// <summary>
		/// Get a base peak chromatogram from an MS/SIM-ALL function.
		/// Spectra in the output may be centroid.
		/// </summary>
		/// <param name="funcNo">function number of the MS function</param>
		/// <param name="polarity">MsPolarity</param>
		/// <returns>List of pairs containing (RT[min], intensity) in the ascending retention time order. null if funcNo does not exist.</returns>
		public List<double[]> Get_BPC(int funcNo, MsPolarity polarity)
		{
			if (funcSet.GetByFuncNo(funcNo) == null) return null;
			return funcSet.GetByFuncNo(funcNo).Get_BPC(polarity);
		}
		/// <summary>
		/// Get an ion chromatogram from an MS/SIM-ALL function.
		/// </summary>
		/// <param name="funcNo">function number of the MS function</param>
		/// <param name="mz">mz</param>
		/// <param name="tolerance">window of the scan size. for example, if you set 0.5 then chromatographic trace will be retrieved from the region spanning [mz-0.5, mz+0.5]</param>
		/// <returns>null if funcNo does not exist.</returns>
		public List<double[]> Get_XIC(int funcNo, double mz, double tolerance)
		{
			return Get_XIC(funcNo, mz, tolerance, MsPolarity.NC);
		}
		/// <summary>
		/// Get an ion chromatogram from an MS/SIM-ALL function.
		/// Spectra in the output may be centroid.
		/// </summary>
		/// <param name="funcNo">function number of the MS function</param>
		/// <param name="polarity">MsPolarity</param>
		/// <param name="mz">mz</param>
		/// <param name="tolerance">window of the scan size. for example, if you set 0.5 then chromatographic trace will be retrieved from the region spanning [mz-0.5, mz+0.5]</param>
		/// <returns>null if funcNo does not exist.</returns>
		public List<double[]> Get_XIC(int funcNo, double mz, double tolerance, MsPolarity polarity)
		{
			if (funcSet.GetByFuncNo(funcNo) == null) return null;
			return funcSet.GetByFuncNo(funcNo).Get_XIC(mz, tolerance, polarity);
		}
		/// <summary>
		/// Get a spectrum from an MS/SIM-ALL function.
		/// Spectra may be centroid.
		/// </summary>
		/// <param name="funcNo">function number of the MS function</param>
		/// <param name="scanNum">scan number</param>
		/// <returns>null if funcNo does not exist.</returns>
		public List<double[]> Get_Spectrum(int funcNo, uint scanNum)
		{
			return Get_Spectrum(funcNo, scanNum, MsPolarity.NC);
		}
		/// <summary>
		/// Get a spectrum from an MS/SIM-ALL function.
		/// </summary>
		/// <param name="funcNo">function number of the MS function</param>
		/// <param name="scanNum">scan number</param>
		/// <param name="polarity">MsPolarity</param>
		/// <returns>null if funcNo does not exist.</returns>
		public List<double[]> Get_Spectrum(int funcNo, uint scanNum, MsPolarity polarity)
		{
			if (funcSet.GetByFuncNo(funcNo) == null) return null;
			return funcSet.GetByFuncNo(funcNo).Get_Spectrum(scanNum, polarity);
		}

		public RDAM_Spectrum RetrieveScan_Raw(int funcNo, uint scanNum)
		{
			if (funcSet.GetByFuncNo(funcNo) == null) return null;
			return funcSet.GetByFuncNo(funcNo).RetrieveScan_Raw(scanNum);
		}
		public RDAM_Scan RetrieveRange_Raw(int funcNo, RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, bool summaryOnly)
		{
			if (funcSet.GetByFuncNo(funcNo) == null) return null;
			return funcSet.GetByFuncNo(funcNo).RetrieveRange_Raw(tmRng, mzRng, minInt, summaryOnly);
		}
		public RDAM_Scan RetrieveRange_Raw(int funcNo, MZ_RANGE mzRng, double minInt, bool summaryOnly)
		{
			if (funcSet.GetByFuncNo(funcNo) == null) return null;
			return funcSet.GetByFuncNo(funcNo).RetrieveRange_Raw(mzRng, minInt, summaryOnly);
		}
		public RDAM_Scan RetrieveRange_Proc(RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, bool summaryOnly)
		{
			// A null retention-time range falls through to the overload that filters by m/z and
			// intensity only.
			if (tmRng == null) return RetrieveRange_Proc(mzRng, minInt, summaryOnly);

			RDAM_Scan prv = new RDAM_ScanProc(summaryOnly);
			RDAM_Spectrum sv;
			// The scans are expected in ascending RT order. The loop skips scans before tmRng.Min
			// and stops at the first scan after tmRng.Max, so later scans are never looked at.
			// Both ends are inclusive.
			foreach (RDAM_Spectrum s in DataProc.Scan)
			{
				if (s.RT.CompareTo(tmRng.Min) >= 0)
				{
					if (s.RT.CompareTo(tmRng.Max) > 0)
						break;
					// Each scan is copied through RestrictRange only when a filter applies.
					// Otherwise the original spectrum object is added as it is.
					if (mzRng != null || minInt > 0)
					{
						// A processed spectrum outside the m/z range restricts to null.
						sv = s.RestrictRange(mzRng, minInt);
						if (sv != null) prv.Add(sv);
					}
					else
					{
						prv.Add(s);
					}
				}
			}

			return prv;
		}
		public RDAM_Scan RetrieveRange_Proc(MZ_RANGE mzRng, double minInt, bool summaryOnly)
		{
			// With no filter and full data requested, the stored DataProc itself is returned, not
			// a copy. Changes made by the caller reach this measurement.
			if ((mzRng == null) && minInt <= 0.0 && !summaryOnly) return DataProc;

			RDAM_Scan prv = new RDAM_ScanProc(summaryOnly);
			RDAM_Spectrum sv;
			foreach (RDAM_Spectrum s in DataProc.Scan)
			{
				// Here RestrictRange is always called, even when mzRng is null, because
				// summary-only output needs new spectra.
				sv = s.RestrictRange(mzRng, minInt);
				if (sv != null) prv.Add(sv);
			}
			return prv;
		}

		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, RDAM_DATA_TYPE tp, int funcNo, bool summaryOnly)
		{
			if (tp == RDAM_DATA_TYPE.RDAM_DATA_RAW)
			{
				return RetrieveRange_Raw(funcNo, tmRng, mzRng, minInt, summaryOnly);
			}
			else if (tp == RDAM_DATA_TYPE.RDAM_DATA_PROCESSED)
			{
				return RetrieveRange_Proc(tmRng, mzRng, minInt, summaryOnly);
			}
			throw new ArgumentException("Invalid RDAM_DATA_TYPE");
		}
		public RDAM_Scan RetrieveRange(MZ_RANGE mzRng, double minInt, RDAM_DATA_TYPE tp, int funcNo, bool summaryOnly)
		{
			if (tp == RDAM_DATA_TYPE.RDAM_DATA_RAW)
			{
				return RetrieveRange_Raw(funcNo, mzRng, minInt, summaryOnly);
			}
			else if (tp == RDAM_DATA_TYPE.RDAM_DATA_PROCESSED)
			{
				return RetrieveRange_Proc(mzRng, minInt, summaryOnly);
			}
			throw new ArgumentException("Invalid RDAM_DATA_TYPE"); ;
		}
		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, MZ_RANGE mzRng, RDAM_DATA_TYPE tp, int funcNo, bool summaryOnly)
		{
			return RetrieveRange(tmRng, mzRng, 0, tp, funcNo, summaryOnly);
		}
		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, double minInt, RDAM_DATA_TYPE tp, int funcNo, bool summaryOnly)
		{
			return RetrieveRange(tmRng, null, minInt, tp, funcNo, summaryOnly);
		}
		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, RDAM_DATA_TYPE tp, int funcNo, bool summaryOnly)
		{
			return RetrieveRange(tmRng, null, 0, tp, funcNo, summaryOnly);
		}
		public RDAM_Scan RetrieveRange(MZ_RANGE mzRng, RDAM_DATA_TYPE tp, int funcNo, bool summaryOnly)
		{
			return RetrieveRange(mzRng, 0, tp, funcNo, summaryOnly);
		}
		public RDAM_Scan RetrieveRange(double minInt, RDAM_DATA_TYPE tp, int funcNo, bool summaryOnly)
		{
			return RetrieveRange((MZ_RANGE)null, minInt, tp, funcNo, summaryOnly);
		}
		public RDAM_Scan RetrieveRange(RDAM_DATA_TYPE tp, int funcNo, bool summaryOnly)
		{
			return RetrieveRange((MZ_RANGE)null, 0, tp, funcNo, summaryOnly);
		}

		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, RDAM_DATA_TYPE tp, bool summaryOnly)
		{
			// Only processed data can leave out funcNo. Raw data always needs a function number,
			// so 0 is passed only on the processed path, where it is ignored.
			if (tp != RDAM_DATA_TYPE.RDAM_DATA_PROCESSED)
				throw new ArgumentException("Type must be DATA_PROCESSED to omit funcNo");

			return RetrieveRange(tmRng, mzRng, minInt, tp, 0, summaryOnly);
		}
		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, MZ_RANGE mzRng, RDAM_DATA_TYPE tp, bool summaryOnly)
		{
			if (tp != RDAM_DATA_TYPE.RDAM_DATA_PROCESSED)
				throw new ArgumentException("Type must be DATA_PROCESSED to omit funcNo");

			return RetrieveRange(tmRng, mzRng, tp, 0, summaryOnly);
		}
		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, double minInt, RDAM_DATA_TYPE tp, bool summaryOnly)
		{
			if (tp != RDAM_DATA_TYPE.RDAM_DATA_PROCESSED)
				throw new ArgumentException("Type must be DATA_PROCESSED to omit funcNo");

			return RetrieveRange(tmRng, minInt, tp, 0, summaryOnly);
		}
		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, RDAM_DATA_TYPE tp, bool summaryOnly)
		{
			if (tp != RDAM_DATA_TYPE.RDAM_DATA_PROCESSED)
				throw new ArgumentException("Type must be DATA_PROCESSED to omit funcNo");

			return RetrieveRange(tmRng, tp, 0, summaryOnly);
		}
		public RDAM_Scan RetrieveRange(MZ_RANGE mzRng, double minInt, RDAM_DATA_TYPE tp, bool summaryOnly)
		{
			if (tp != RDAM_DATA_TYPE.RDAM_DATA_PROCESSED)
				throw new ArgumentException("Type must be DATA_PROCESSED to omit funcNo");

			return RetrieveRange(mzRng, minInt, tp, 0, summaryOnly);
		}
		public RDAM_Scan RetrieveRange(MZ_RANGE mzRng, RDAM_DATA_TYPE tp, bool summaryOnly)
		{
			if (tp != RDAM_DATA_TYPE.RDAM_DATA_PROCESSED)
				throw new ArgumentException("Type must be DATA_PROCESSED to omit funcNo");

			return RetrieveRange(mzRng, tp, 0, summaryOnly);
		}
		public RDAM_Scan RetrieveRange(double minInt, RDAM_DATA_TYPE tp, bool summaryOnly)
		{
			if (tp != RDAM_DATA_TYPE.RDAM_DATA_PROCESSED)
				throw new ArgumentException("Type must be DATA_PROCESSED to omit funcNo");

			return RetrieveRange(minInt, tp, 0, summaryOnly);
		}

		////////////////////

		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, RDAM_DATA_TYPE tp, int funcNo)
		{
			return RetrieveRange(tmRng, mzRng, minInt, tp, funcNo, false);
		}
		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, MZ_RANGE mzRng,                     RDAM_DATA_TYPE tp, int funcNo)
		{
			return RetrieveRange(tmRng, mzRng, tp, funcNo, false);
		}
		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, double minInt, RDAM_DATA_TYPE tp, int funcNo)
		{
			return RetrieveRange(tmRng, minInt, tp, funcNo, false);
		}
		public RDAM_Scan RetrieveRange(RT_RANGE tmRng,                                     RDAM_DATA_TYPE tp, int funcNo)
		{
			return RetrieveRange(tmRng, tp, funcNo, false);
		}
		public RDAM_Scan RetrieveRange(MZ_RANGE mzRng, double minInt, RDAM_DATA_TYPE tp, int funcNo)
		{
			return RetrieveRange(mzRng, minInt, tp, funcNo, false);
		}
		public RDAM_Scan RetrieveRange(MZ_RANGE mzRng,                                     RDAM_DATA_TYPE tp, int funcNo)
		{
			return RetrieveRange(mzRng, tp, funcNo, false);
		}
		public RDAM_Scan RetrieveRange(double minInt, RDAM_DATA_TYPE tp, int funcNo)
		{
			return RetrieveRange(minInt, tp, funcNo, false);
		}

		////////////////////

		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, RDAM_DATA_TYPE tp)
		{
			return RetrieveRange(tmRng, mzRng, minInt, tp, false);
		}
		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, MZ_RANGE mzRng, RDAM_DATA_TYPE tp)
		{
			return RetrieveRange(tmRng, mzRng, tp, false);
		}
		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, double minInt, RDAM_DATA_TYPE tp)
		{
			return RetrieveRange(tmRng, minInt, tp, false);
		}
		public RDAM_Scan RetrieveRange(RT_RANGE tmRng, RDAM_DATA_TYPE tp)
		{
			return RetrieveRange(tmRng, tp, false);
		}
		public RDAM_Scan RetrieveRange(MZ_RANGE mzRng, double minInt, RDAM_DATA_TYPE tp)
		{
			return RetrieveRange(mzRng, minInt, tp, false);
		}
		public RDAM_Scan RetrieveRange(MZ_RANGE mzRng, RDAM_DATA_TYPE tp)
		{
			return RetrieveRange(mzRng, tp, false);
		}
		public RDAM_Scan RetrieveRange(double minInt, RDAM_DATA_TYPE tp)
		{
			return RetrieveRange(minInt, tp, false);
		}

		public RDAM_Scan WholeRawSummary(int funcNo)
		{
			// A summary of the full raw range of one function, with no RT, m/z or intensity
			// filter.
			return RetrieveRange(RDAM_DATA_TYPE.RDAM_DATA_RAW, funcNo, true);
		}

		public RDAM_Scan WholeProcSummary()
		{
			return RetrieveRange(RDAM_DATA_TYPE.RDAM_DATA_PROCESSED, 0, true);
		}

		public RDAM_Scan WholeProc_Sel()
		{
			foreach (RDAM_PDS_RETVAL prv in caller.PDS.Read())
			{
				// The first PDS entry whose id is 0 or the sample-select version is returned. Any
				// later matches are ignored, and null means none was found.
				if (prv.Id == 0 || prv.Id == RDAM_PDS_VERSION_ID.PDS_VERSION_SMPLSEL)
				{
					return ((RDAM_Scan)prv.Value);
				}
			}
			return null;
		}

		public RDAM_SpectrumProcSD WholeProc_SD()
		{
			foreach (RDAM_PDS_RETVAL prv in caller.PDS.Read(RDAM_PDS_VERSION_ID.PDS_VERSION_SPOTDTCT1))
			{
				// Only the first entry with the spot-detection version is returned. The loop is
				// used just to take that first item or fall through to null.
				return ((RDAM_SpectrumProcSD)prv.Value);
			}
			return null;
		}
		/// <summary>
		/// This is lazy: the PDS entries are read only as the caller enumerates them.
		/// </summary>
		public IEnumerable<RDAM_PDS_RETVAL> WholeProc_Any()
		{
			foreach (RDAM_PDS_RETVAL prc in caller.PDS.Read())
			{
				yield return prc;
			}
		}

		public TimeSpan? Scan2RT(int funcNo, uint scanNum)
		{
			return caller.VLS.Scan2RT(funcNo, scanNum);
		}

		public double? Scan2RTmin(int funcNo, uint scanNum)
		{
			TimeSpan? tm = Scan2RT(funcNo, scanNum);
			// A scan with no known RT gives null instead of 0 minutes. For example, 90 seconds
			// gives 1.5.
			return tm.HasValue ? (double?)tm.Value.TotalMinutes : null;
		}
	}
}
