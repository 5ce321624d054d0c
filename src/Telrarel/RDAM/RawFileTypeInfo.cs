namespace Telrarel.RDAM
{
/// <summary>
/// Provides interface to access the definition information of <see cref="Telrarel.RDAM.RawFileType"/> for internal use
/// </summary>
/// <remarks>
/// direct dictionary access ... not implemented
/// </remarks>
public static class RawFileTypeInfo {
  
  /// <summary>
  /// This instance only reads the shared static table, so availability set through any
  /// RawFileTypeDict instance shows here.
  /// </summary>
  static private RawFileTypeDict dict = new RawFileTypeDict();

  /// <summary>
  /// Return the ConverterServerProgName <see cref="Telrarel.RDAM.RAW_FILE_TYPE_ENT.ConverterServerProg"/> configured for the specified RawFileType <see cref="Telrarel.RDAM.RawFileType"/>.
  /// </summary>
  /// <param name="type"> <see cref="Telrarel.RDAM.RawFileType"/> variable</param>
  /// <returns>ConverterServerProgName</returns> 
  public static string GetConversionServerProgName(RawFileType type) {
    return dict.GetConversionServerProgName(type);
  }

  /// <summary>
  /// Return the ConverterServerPipeName <see cref="Telrarel.RDAM.RAW_FILE_TYPE_ENT.ConverterServerPipe"/> configured for the specified RawFileType <see cref="Telrarel.RDAM.RawFileType"/>.
  /// </summary>
  /// <param name="type"> <see cref="Telrarel.RDAM.RawFileType"/> variable</param>
  /// <returns>ConverterServerPipeName</returns> 
  public static string GetConversionServerPipeName(RawFileType type) {
    return dict.GetConversionServerPipeName(type);
  }

  /// <summary>
  /// Check the RawFileType of the file, and return <see cref="Telrarel.RDAM.RawFileType"/>.
  /// </summary>
  /// <param name="rawFilePath">raw file path to be checked</param>
  /// <returns><see cref="Telrarel.RDAM.RawFileType"/></returns>
  public static RawFileType GetRawFileType(string rawFilePath) {
    // Passes includeUnsupported true, so a recognised extension resolves to its type even when
    // that type is disabled.
    return dict.CheckType_RawType(rawFilePath, true);
  }

} // end of public static class RawFileTypeInfo
    
}//end of namespace Telrarel.RDAM
