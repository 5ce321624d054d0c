using System;
using System.Collections.Generic;
using System.IO;

namespace Telrarel.RDAM
{
/// <summary>
/// Dictionary class for rawfile types and management of supported rawfile types in RDAM DLL
/// </summary>
/// <remarks> This is designed to have the functionality to manage raw-file types currently available
/// (or to be available in extension). <br />
/// All the supported raw-file types are listed and traced here, so one can plug or replug (i.e. enable/disable) 
/// the support for them.
/// </remarks>
public class RawFileTypeDict {

// the seeds: These are the definitions of the supported rwfile-types

/// <summary>
/// <b>static private</b>: the Raw-File-Type dictionary that contains the true/false of the building-in functions 
/// (thus not shows the customized RawTypes)
/// </summary>
/// <remarks>
/// This is where the supported RawFileTypes are defined internally.<br />
/// Actual RawTypeFiles with the extensions supported are listed in RAW_FILE_TYPE_ENT structs.
/// </remarks>
static RAW_FILE_TYPE_ENT[] dict = {
    new RAW_FILE_TYPE_ENT( RawFileType.MzXml, "", "mzXML",
                           ".mzxml", "mzXML file (*.mzxml)|*.mzxml", false, false,
                           "ABFCvtSvrMzXML.exe", "ABFCvtMzXML", false ),
    new RAW_FILE_TYPE_ENT( RawFileType.netCDF, "", "NetCDF", ".cdf", "NetCDF file (*.cdf)|*.cdf", false, false,
                           "ABFCvtSvrNetCD.exe", "ABFCvtCDF", false ),
    new RAW_FILE_TYPE_ENT( RawFileType.ThermoRaw, "Thermo", "Thermo Xcalibur Raw", ".raw", "Thermo Raw file(*.raw)|*.raw", false, false,
                           "ABFCvtSvrThmRw.exe", "ABFCvtThmRw", false  ),
    new RAW_FILE_TYPE_ENT( RawFileType.WatersRaw, "Waters", "Waters MassLynx Raw", ".raw", "Waters Raw directory(*.raw)|*.raw", true, false,
                           "ABFCvtSvrWtrRw.exe", "ABFCvtWtrRw", false ),
    new RAW_FILE_TYPE_ENT( RawFileType.AbWiff, "AB_SciEx", "AB_SciEx Analyst Wiff", ".wiff", "AB_SciEx Wiff file(*.wiff)|*.wiff", false, true,
                           "ABFCvtSvrABWf.exe", "ABFCvtABWf", true ),
    new RAW_FILE_TYPE_ENT( RawFileType.AgilentD, "Agilent", "Agilent MassHunter d", ".d", "Agilent D directory(*.d)|*.d", true, true,
                           "ABFCvtSvrAgMH.exe", "ABFCvtAgMH", false ),
    new RAW_FILE_TYPE_ENT( RawFileType.BrukerD, "Bruker", "Bruker CompassXtract d", ".d", "Bruker D directory(*.d)|*.d", true, false,
                        "ABFCvtSvrBkrD.exe", "ABFCvtBkrD", false ),
    new RAW_FILE_TYPE_ENT( RawFileType.ShimadzuLCD, "Shimadzu", "Shimadzu LabSolution lcd", ".lcd", "Shimadzu LCD file(*.lcd)|*.lcd", false, true,
                           "ABFCvtSvrSmzLCD.exe", "ABFCvtSmzLCD", false ),
    new RAW_FILE_TYPE_ENT( RawFileType.ShimadzuMALDI, "Shimadzu", "Shimadzu LaunchPad run", ".run", "Shimadzu MAIDL run file(*.run)|*.run", false, false,
                           "ABFCvtSvrSmzMALDI.exe", "ABFCvtSvrSmzMALDI", false ),
    new RAW_FILE_TYPE_ENT( RawFileType.SlsNc, "", "SlsNc", ".nc", "Shoreline sci NetCDF file (*.nc)|*.nc", false, false,
                           "ABFCvtSvrNetCD.exe", "ABFCvtCDF", false ),
    new RAW_FILE_TYPE_ENT( RawFileType.TestConversionServer, "TestServer", "Test Conversion Server", ".pl", "Test conversion server (*.pl)|*.pl", false, false,
                           "ABFCvtTestSvr.exe", "ABFCvtTest", true ),
    new RAW_FILE_TYPE_ENT( RawFileType.Any, "", "Any file", "", "Any file(*.*)|*.*", false, false, null, null, false ),
    
    };

/// <summary>
/// This is static fixed dictionary ent for handling internal known but unsupported rawfile
/// </summary>
/// <remarks>Maybe this is not really necessary ...</remarks>
static RAW_FILE_TYPE_ENT unknown = new RAW_FILE_TYPE_ENT(RawFileType.Unknown, "", "Unknown","", "Unknown file(*.*)|*.*", false, false, null, null, false);

/// <summary>
/// This is to handle the known but unsupported rawfile
/// </summary>
/// <remarks>
/// dictionary ent
/// </remarks>
static RAW_FILE_TYPE_ENT unsupported = new RAW_FILE_TYPE_ENT(RawFileType.Unsupported, "", "Unsupported","", "", false, false, null, null, false);

/// <summary>
/// The path of the file checked last by <see cref="checkType"/>
/// </summary>
static string lastCheckedFile = "";

/// <summary>
/// The type found for the file checked last by <see cref="checkType"/>
/// </summary>
static RAW_FILE_TYPE_ENT lastCheckedType = unknown;

/// <summary>
/// The includeUnsupported flag of the check that gave <see cref="lastCheckedType"/>
/// </summary>
static bool lastCheckedIncludeUnsupported;

/// <summary>
/// Used to get a dictionary ent that has a specified maker name, 
/// used internally to tell the makers of ".d" folders apart.
/// </summary>
/// <param name="makerName">the maker name, like: Shimadzu, AB_SciEx, Waters etc...</param>
/// <returns>returns the dict entry for maker given <b>makerName</b></returns>
static RAW_FILE_TYPE_ENT getByMakerName(string makerName) {
    // Linear scan returns the first entry whose maker matches, so the order of the dict array
    // decides which entry wins when two entries share a maker name.
    foreach (RAW_FILE_TYPE_ENT ent in dict) {
      if (ent.MakerName == makerName) {
        return ent;
      }
    }
    // Falls back to the shared unknown entry, never null, so callers can read its fields without a
    // null check.
    return unknown;
  }

/// <summary>
/// Default constructor
/// </summary>
public RawFileTypeDict() {
}

/// <summary>
/// Constructor, used if you need to set all the available flags 
/// </summary>
/// <param name="setAllAvailable">use true, if you use <see cref="setAllAvailable"/>, otherwise use false </param>
public RawFileTypeDict(bool setAllAvailable) {
  // Passing false leaves every flag as the dict array declares it; all entries are declared with
  // the flag false.
  if (setAllAvailable) {
    this.setAllAvailable();
  }
}
  
/// <summary>
/// Set all avaiable flags in <see cref="RAW_FILE_TYPE_ENT"/> to true
/// </summary>
public void setAllAvailable() {
  // The dict array is static, so this turns types on for every RawFileTypeDict instance and for
  // RawFileTypeInfo too, not just for this object.
  for (int i = 0;  i < dict.Length; i++) {
    // Placeholder types are never enabled; among the declared entries this only skips Any, since
    // None, Unsupported and Unknown have no entry in the array.
    if ( dict[i].RawFileType != RawFileType.None && 
         dict[i].RawFileType != RawFileType.Any && 
         dict[i].RawFileType != RawFileType.Unsupported && 
         dict[i].RawFileType != RawFileType.Unknown) {
      dict[i].IsAvailable = true;     
    }
  }
}

/// <summary>
/// Set the available flag of the specified rawfiletype to the given value
/// </summary>
/// <param name="type">RawFileType to be set</param>
/// <param name="val">value to be set </param>
public void setAvailable(RawFileType type, bool val) {
    // Only the first entry with a matching type is changed; a type with no entry in the array
    // falls through silently with no exception.
    for (int i = 0; i<dict.Length; i++) {
      if (dict[i].RawFileType == type) {
        // Asking to set a placeholder type such as Any throws, whereas an undeclared type is
        // ignored by the loop.
        if ( dict[i].RawFileType != RawFileType.None && 
             dict[i].RawFileType != RawFileType.Any &&
             dict[i].RawFileType != RawFileType.Unsupported && 
             dict[i].RawFileType != RawFileType.Unknown) {
          dict[i].IsAvailable = val;     
          return;
        } else {
          throw new System.ArgumentException("Invalid RawFileType " + type.ToString(), "type");
        }
      }
    }
}

/// <summary>
/// Set mulitiple availability at a time. This function internally calls <see cref="setAvailable"/>
/// </summary>
/// <param name="types">array of the types to be set to available</param>
internal void setAvailableOn(List<RawFileType> types) {
    // Stops at the first invalid type with an ArgumentException, leaving the types before it
    // already switched on.
    foreach (RawFileType type in types) {
      setAvailable(type, true);
    }
}

/// <summary>
/// provides access ability standard to mzXML flag
/// </summary>
internal bool isMzXmlAvailable {
    get {
        return this.IsAvailable(RawFileType.MzXml);
    }
    set {
    this.setAvailable(RawFileType.MzXml, value);
  }
}

/// <summary>
/// provides access ability standard to netCDF flag
/// </summary>
internal bool isNetCDFAvailable {
    get {
        return this.IsAvailable(RawFileType.netCDF);
    }
    set {
    this.setAvailable(RawFileType.netCDF, value);
  }
}

/// <summary>
/// provides direct access of the flag to ThermoRaw
/// </summary>
internal bool isThermoRawAvailable {
    get {
        return this.IsAvailable(RawFileType.ThermoRaw);
    }
    set {
      this.setAvailable(RawFileType.ThermoRaw, value);
    }
}

/// <summary>
/// provides direct access of the flag to WatersRaw
/// </summary>
internal bool isWatersRawAvailable {
    get {
        return this.IsAvailable(RawFileType.WatersRaw);
    }
    set {
      this.setAvailable(RawFileType.WatersRaw, value);
    }
}

/// <summary>
/// provides direct acces to the AbWiff flag
/// </summary>
internal bool isAbWiffAvailable {
    get {
      return this.IsAvailable(RawFileType.AbWiff);
    }
    set {
      this.setAvailable(RawFileType.AbWiff, value);
    }
}

/// <summary>
/// provides direct access of the flag to AgilentD
/// </summary>
internal bool isAgilentDAvailable {
    get {
      return this.IsAvailable(RawFileType.AgilentD);
    }
    set {
      this.setAvailable(RawFileType.AgilentD, value);
    }
}

/// <summary>
/// provides direct access of the flag to BrukerD
/// </summary>
internal bool isBrukerDAvailable {
    get {
      return this.IsAvailable(RawFileType.BrukerD);
    }
    set {
      this.setAvailable(RawFileType.BrukerD, value);
    }
}

/// <summary>
/// provides direct access of the flag to ShimadzuLCD
/// </summary>
internal bool isShimadzuLCDAvailable {
    get {
      return this.IsAvailable(RawFileType.ShimadzuLCD);
    }
    set {
      this.setAvailable(RawFileType.ShimadzuLCD, value);
    }
}

/// <summary>
/// provides direct access of the flag to Shimadzu LAunchPad MALDI .run
/// </summary>
internal bool isShimadzuMALDIAvailable {
    get {
      return this.IsAvailable(RawFileType.ShimadzuMALDI);
    }
    set {
      this.setAvailable(RawFileType.ShimadzuMALDI, value);
    }
}

/// <summary>
/// provides direct access of the flag to SlsNc
/// </summary>
internal bool isSlsNcAvailable {
    get {
      return this.IsAvailable(RawFileType.SlsNc);
    }
    set {
      this.setAvailable(RawFileType.SlsNc, value);
    }
}

/// <summary>
/// internal used "checkType" function that returns <see cref="Telrarel.RDAM.RAW_FILE_TYPE_ENT"/> 
/// for given rawfile path 
/// </summary>
/// <param name="filePath"> string filePath</param>
/// <param name="includeUnsupported">whether or not unsupported types should be included in search</param>
/// <returns>the dictionary entry found, or the unknown entry</returns>
internal RAW_FILE_TYPE_ENT checkType(string filePath, bool includeUnsupported) {
    // Rejects null and empty paths before File.Exists, which would otherwise just return false for
    // them.
    if (filePath == null || filePath == "") {
      throw new ArgumentException("null or empty filePath");
    }
    if (!File.Exists(filePath) && !Directory.Exists(filePath)) {
      throw new FileNotFoundException("Specified input file not found", filePath);
    }
    // The cache key is stored before detection, so if GetAttributes throws afterwards,
    // lastCheckedType still holds the previous file's type.
    lastCheckedFile = filePath;
    lastCheckedIncludeUnsupported = includeUnsupported;

    // Lower-casing lets ".RAW" match the ".raw" entries; the extensions in the array are all lower
    // case.
    string ext = Path.GetExtension(filePath).ToLower();
    // The folder flag separates same-extension entries, e.g. a Thermo .raw file from a Waters .raw
    // directory.
    bool isFolder = ((File.GetAttributes(filePath) & FileAttributes.Directory) == FileAttributes.Directory);
    // A ".d" folder can be Agilent or Bruker; an AcqData subfolder marks Agilent, and anything
    // else is taken as Bruker.
    if (ext == ".d" ) {
      if (isFolder) {
        RAW_FILE_TYPE_ENT type;
        if (Directory.Exists(Path.Combine(filePath, "AcqData"))) {
          type = getByMakerName("Agilent");
        } else {
          type = getByMakerName("Bruker");
        }
        // As in the loop below, a disabled type gives unknown unless includeUnsupported is set.
        if (!includeUnsupported && !type.IsAvailable) type = unknown;
        lastCheckedType = type;
        if (!includeUnsupported) {
          checkActualAvailabilityOfTheType(type);
        }
        return type;
      }
    }
    // The first entry matching extension and folder flag wins; Any has an empty extension and a
    // file always has some extension here, so it is not reached for a normal file.
    foreach (RAW_FILE_TYPE_ENT ent in dict) {
      if (ext == ent.Extension && isFolder == ent.IsFolder) {
        // A disabled entry is skipped rather than returned, so the search goes on and can still
        // end at unknown.
        if (includeUnsupported || ent.IsAvailable) {
          lastCheckedType = ent;
          if (!includeUnsupported) {
            checkActualAvailabilityOfTheType(ent);
          }
          return ent;
        }
      }
    }
    // Unknown is cached too, so a repeat call for the same path returns Unknown without looking at
    // the disk again.
    lastCheckedType = unknown;
    return unknown;
}

/// <summary>
/// the function that all the folks are looking for: check if the specified file is one of the 
/// supported extensions and folder attribs, if found returns respective flag
/// </summary>
/// <param name="filePath"> string filePath</param>
/// <param name="includeUnsupported">whether or not unsupported types should be included in search</param>
/// <returns><see cref="Telrarel.RDAM.RawFileType"/></returns>
public RawFileType CheckType_RawType(string filePath, bool includeUnsupported) {
  // The cache is static and keyed on the path and includeUnsupported.
  if (filePath == lastCheckedFile && includeUnsupported == lastCheckedIncludeUnsupported) {
    return lastCheckedType.RawFileType;
  }
  
  return checkType(filePath, includeUnsupported).RawFileType;
}

/// <summary>
/// the <see cref="Telrarel.RDAM.RawFileType"/> checker that gives the rawType based on extension to user
/// (by unsupported types as the default)
/// </summary>
/// <param name="filePath">valid raw file path that the user want to check</param>
/// <returns><see cref="Telrarel.RDAM.RawFileType"/></returns>
/// <remarks>supported rawfile types should be refered with <see cref="Telrarel.RDAM.RawFileTypeDict"/></remarks>
/// <since>Ver1.4</since>
public RawFileType CheckType_RawType(string filePath) {
          // The default excludes disabled types, unlike RawFileTypeInfo.GetRawFileType, which
          // includes them.
          return CheckType_RawType(filePath, false);
}

/// <summary>
/// internally used check on specified rawtype already existing in users machine
/// (currently does nothing)
/// </summary>
/// <param name="typeEnt">type ent provided for checking</param>
internal void checkActualAvailabilityOfTheType(RAW_FILE_TYPE_ENT typeEnt) {
}

/// <summary>
/// private/internal getDict function: abstract the iteration process
/// </summary>
/// <returns>internal RAW_FILE_TYPE_DICT ent correspond to the specified rwType</returns>
internal RAW_FILE_TYPE_ENT getDict(RawFileType type) {
    // Returns the first entry with that type; placeholder types with no entry come back as
    // unknown.
    foreach (RAW_FILE_TYPE_ENT t in dict) {
      if (t.RawFileType == type) {
        return t;
      }
    }
    return unknown;
}

/// <summary>
/// Return the rawfiletype description that corresponds to the specified RawFileType
/// </summary>
/// <param name="type"> <see cref="Telrarel.RDAM.RawFileType"/> variable</param>
/// <returns>description string</returns> 
public string GetDescription(RawFileType type) {
        return this.getDict(type).RawFileDesc;
}

/// <summary>
/// Return the extention (including dot) that corresponds to the specified RawFileType
/// </summary>
/// <param name="type"> <see cref="Telrarel.RDAM.RawFileType"/> variable</param>
/// <returns>extention string, with a dot</returns> 
public string GetExtension(RawFileType type) {
        return this.getDict(type).Extension;
}

/// <summary>
/// Return the description to be used in filter dialog maintained by the system dialogectr, that corresponds to the specified RawFileType
/// </summary>
/// <param name="type"> <see cref="Telrarel.RDAM.RawFileType"/> variable</param>
/// <returns>description combined with extention string, using the Filter string format used by the standard filter dialog.</returns> 
/// <remarks>The filter string format is like "Description (*.extention)|*.extention"</remarks>
public string GetFilter(RawFileType type) {
		// Any yields "Any file(*.*)|*.*"; types with no entry get the unknown entry's filter,
		// "Unknown file(*.*)|*.*".
		return this.getDict(type).ExtFilter;
}

/// <summary>
/// Return whether the specified RawFileType <see cref="Telrarel.RDAM.RawFileType"/> is for directory.
/// </summary>
/// <param name="type"> <see cref="Telrarel.RDAM.RawFileType"/> variable</param>
/// <returns>true if the specified RawFileType <see cref="Telrarel.RDAM.RawFileType"/> is for directory., otherwise false</returns> 
public bool IsFolder(RawFileType type) {
        return this.getDict(type).IsFolder;
}

/// <summary>
/// Return whether the specified RawFileType <see cref="Telrarel.RDAM.RawFileType"/> is essential 
/// to set the chromatogram in MsManager context.
/// </summary>
/// <param name="type"> <see cref="Telrarel.RDAM.RawFileType"/> variable</param>
/// <returns>true if the specified RawFileType is essential to set the chromatogram in MsManager context, otherwise false</returns> 
public bool IsEssentialMM(RawFileType type) {
        return this.getDict(type).IsEssentialMM;
}

/// <summary>
/// Return whether the specified RawFileType <see cref="Telrarel.RDAM.RawFileType"/> is available.
/// </summary>
/// <param name="type"> <see cref="Telrarel.RDAM.RawFileType"/> variable</param>
/// <returns>true if the specified RawFileType is available as a raw data-file, otherwise false</returns> 
/// <remarks>IsAvailable value can be set by <see cref="setAvailable"/>, <see cref="setAvailableOn"/>, and 
/// <see cref="setAllAvailable"/>.</remarks>
public bool IsAvailable(RawFileType type) {
        return this.getDict(type).IsAvailable;
}

/// <summary>
/// Return the ConverterServerProgName <see cref="Telrarel.RDAM.RAW_FILE_TYPE_ENT.ConverterServerProg"/> configured for the specified RawFileType <see cref="Telrarel.RDAM.RawFileType"/>.
/// </summary>
/// <param name="type"> <see cref="Telrarel.RDAM.RawFileType"/> variable</param>
/// <returns>ConverterServerProgName</returns> 
public string GetConversionServerProgName(RawFileType type) {
        // Null for Any and for types with no entry; MzXml is "ABFCvtSvrMzXML.exe".
        return this.getDict(type).ConverterServerProg;
}

/// <summary>
/// Return the ConverterServerPipeName <see cref="Telrarel.RDAM.RAW_FILE_TYPE_ENT.ConverterServerPipe"/> configured for the specified RawFileType <see cref="Telrarel.RDAM.RawFileType"/>.
/// </summary>
/// <param name="type"> <see cref="Telrarel.RDAM.RawFileType"/> variable</param>
/// <returns>ConverterServerPipeName</returns> 
public string GetConversionServerPipeName(RawFileType type) {
		// netCDF and SlsNc share the pipe "ABFCvtCDF", so a pipe name does not identify a single
		// type.
		return this.getDict(type).ConverterServerPipe;
}

/// <summary>
/// Check <see cref="Telrarel.RDAM.RawFileType"/> of the given extension is defined belonging 
/// to RDAM DLL, and available for the use.
/// </summary>
/// <param name="ext"> Extension of the rawFileType</param>
/// <param name="includeUnsupported">whether or not unsupported types should be included in search</param>
/// <returns>true if the given extension is defined belonging to RDAM DLL, and available for the use.</returns> 
public bool IsRawExtension(string ext, bool includeUnsupported) {
        foreach (RAW_FILE_TYPE_ENT t in dict) {
          // The argument is lower-cased but keeps its dot, so ".RAW" matches and "raw" does not;
          // with includeUnsupported true, an empty string matches the Any entry.
          if (t.Extension == ext.ToLower()) {
            // Two types share ".raw" and ".d"; the result is true if any entry with that extension
            // qualifies.
            if (includeUnsupported || t.IsAvailable) {
              return true;
            }
          }
        }
	    return false;
}

/// <summary>
/// Check <see cref="Telrarel.RDAM.RawFileType"/> of the given extension is defined belonging 
/// to RDAM DLL, and available for the use.
/// </summary>
/// <param name="ext"> Extension of the rawFileType</param>
/// <returns>true if the given extension is defined belonging to RDAM DLL, and available for the use.</returns> 
public bool IsRawExtension(string ext) {
        return IsRawExtension(ext, false);
}

/// <summary>
/// List all the extensions of the raw file types
/// </summary>
/// <param name="includeUnsupported">whether or not unsupported types should be included</param>
/// <returns>array of the extensions</returns>
public string[] ListRawExtensions(bool includeUnsupported) {
  // The list can hold duplicates (".raw", ".d") and, with includeUnsupported, the empty extension
  // of Any.
  List<string> lx = new List<string>();
  foreach (RAW_FILE_TYPE_ENT type in dict) {
    if (includeUnsupported || type.IsAvailable) {
      lx.Add(type.Extension);
    }
  }
  return lx.ToArray();
}

/// <summary>
/// List all the extensions of the available raw file types
/// </summary>
/// <returns>array of the extensions</returns>
public string[] ListRawExtensions() {
  return ListRawExtensions(false);
}

/// <summary>
/// lists the types to internally
/// </summary>
/// <param name="includeUnsupported">whether or not unsupported types should be included</param>
/// <returns>enumeration of the dictionary entries</returns>
internal IEnumerable<RAW_FILE_TYPE_ENT> listAllTypes(bool includeUnsupported) {
  foreach (RAW_FILE_TYPE_ENT ent in dict) {
    // Filtering is lazy, so flags changed during enumeration affect entries not yet yielded.
    if (!includeUnsupported && !ent.IsAvailable) continue;
    yield return ent;
  }
}

/// <summary>
/// lists the type to internally
/// </summary>
/// <returns>enumeration of the available dictionary entries</returns>
internal IEnumerable<RAW_FILE_TYPE_ENT> listAllTypes() {
  // Same as listAllTypes(false); kept as a separate iterator, so it also evaluates lazily.
  foreach (RAW_FILE_TYPE_ENT ent in this.listAllTypes(false)) {
    yield return ent;
  }
}

}


}
