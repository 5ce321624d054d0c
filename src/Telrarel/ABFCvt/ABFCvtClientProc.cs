/*
 * Runs a separate conversion-server program that turns raw instrument files into output files, and
 * talks to it over a named pipe whose name is unique to each instance. Each public Convert* entry
 * point fills a queue of input/output groups and sets mode flags, then calls requestConversion.
 * That method validates the queue, starts the server with the pipe name and option switches as
 * arguments, and runs the client loop. The loop answers each RDY from the server by dequeuing one
 * group and sending its options and paths. It turns the server's status, progress, error and
 * warning lines into the shared result and BackgroundWorker reports. With a BackgroundWorker, the
 * loop runs on its own thread while the caller polls for cancellation every 500 ms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Pipes;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.ComponentModel;
using System.Text.RegularExpressions;
using Telrarel.RDAM;

namespace Telrarel.ABFCvt {
  /// <summary>
  /// ABFファイルコンバーターのクライアント側クラス
  /// </summary>
  public class ABFCvtClientProc {
    /// <summary>
    /// When true, the server is started with its own visible window and a DEBUG argument instead of
    /// with redirected, hidden streams.
    /// </summary>
    public static bool DEBUG = false;
    /// <summary>
    /// While true, the client writes none of its [cc] trace lines to the console.
    /// </summary>
    public static bool SILENT = true;

    /// <summary>
    /// Sent to the server as OVRWT, and used by checkParameters to allow an existing output file;
    /// the two append entry points leave it at whatever the previous call set.
    /// </summary>
    private bool forceOverwrite;
    /// <summary>
    /// Sent as APND; in append mode an existing output file is accepted, and a raw type mismatch is
    /// an error rather than a skipped file.
    /// </summary>
    private bool appendMode;
    /// <summary>
    /// Sent as MRGONE; true when one InOutFiles holds several inputs bound for a single output.
    /// </summary>
    private bool mergeIntoSingleOutput;
    private NamedPipeClientStream namedPipeClientStream;
    private StreamReader strmRdr;
    /// <summary>
    /// Both streams are created for each connection in actualClientProcess;
    /// StartNewSessionBySendingParams writes the session lines through strmWtr.
    /// </summary>
    private StreamWriter strmWtr;
    /// <summary>
    /// Started by invokeCvtServerProcess, polled while connecting, killed on cancel and disposed
    /// once the client loop returns.
    /// </summary>
    private Process cvtServerProc;
    private string currentDataFile;
    /// <summary>
    /// One entry per server session; each RDY from the server dequeues the next entry, and an empty
    /// queue ends listening.
    /// </summary>
    private Queue<InOutFiles> inOutFilesQueue;
    private BackgroundWorker bkgndWkr;
    private RDAM_CONVERT_PROCESS_STATUS cvtStatus;
    /// <summary>
    /// Classifies each input path by raw file type so checkParameters can compare it with
    /// RawFileTypeAcceptable.
    /// </summary>
    private RawFileTypeDict rawTypeDict = new RawFileTypeDict(true);
    /// <summary>
    /// The last percentage reported, so a repeated PRGRS value is not reported again; -1 lets the
    /// first value through and is restored at each Start status.
    /// </summary>
    private int prevPctProgress = -1;

    /// <summary>
    /// Compared with the upper-cased extension of each output path, so ".abf" passes as ".ABF".
    /// </summary>
    private static readonly string[] acceptableExtensions = { ".RDAM", ".ABF", ".LRP", ".MQM", ".SPJX" };

    // 属性 //
    public string ServerProgPath { get; private set; }
    /// <summary>
    /// The prefix given to the constructor, an underscore and a fresh GUID, so each instance gets
    /// its own pipe name.
    /// </summary>
    public string PipeName { get; private set; }
    public RawFileType RawFileTypeAcceptable { get; private set; }
    /// <summary>
    /// These three are sent to the server as MLTMES, ANNOT and BKUP, and all default to true.
    /// </summary>
    public bool HasMultiMeasure { get; set; }
    public bool HasAnnot { get; set; }
    public bool TakeBackup { get; set; }
    /// <summary>
    /// Sent as CUTOFF; null, or a value outside the range 0 to below 100, is sent as -1.
    /// </summary>
    public float? PercentIntensityCutoff { get; set; }

    /// <summary>
    /// These vendor switches are not part of the session messages; invokeCvtServerProcess turns
    /// each one that is true into a command-line argument of the server.
    /// </summary>
    public bool Waters_ForceToSeparatePosNegMsFunctions { get; set; }
    public bool Waters_ForceTentativelyAssignPolarityToDualMsFunctions { get; set; }
    public bool Waters_ForceToSeparateMsFunctionsExceptTargetMonitoring { get; set; }
    public bool Waters_ForceToSuppressMsLevelAssignmentFromCollisionEnergyForMultipleTofMsFunctions { get; set; }
    public bool ABWiff_ForceToSeparateMsFunctons { get; set; }
    /// <summary>
    /// Sent both as the SEPFL option and as a server argument; when true, checkParameters lets the
    /// output path be an existing directory.
    /// </summary>
    public bool IsOutputFileSeparateByMeasurementFunction { get; set; }

    // Methods //
    public ABFCvtClientProc( RawFileType rawFileType, BackgroundWorker bw, RDAM_CONVERT_PROCESS_STATUS status ) :
      this( RawFileTypeInfo.GetConversionServerPipeName( rawFileType ), RawFileTypeInfo.GetConversionServerProgName( rawFileType ), rawFileType, bw, status )
    {
    }
    
    /// <summary>
    /// Synchronous use: there is no BackgroundWorker, and the status object is built from an empty
    /// string.
    /// </summary>
    public ABFCvtClientProc( RawFileType rawFileType )
      : this( rawFileType, null, new RDAM_CONVERT_PROCESS_STATUS("") )
    {
    }

    /// <summary>
    /// Throws NotSupportedException when the raw type has no pipe prefix or server name, or when
    /// GetServerProgPath finds no program; every option property starts at the default set here.
    /// </summary>
    public ABFCvtClientProc( string pipeNamePrefix, string serverProgName, RawFileType rawFileType, BackgroundWorker bw, RDAM_CONVERT_PROCESS_STATUS status ) {
      if( pipeNamePrefix == null || serverProgName == null ) throw new NotSupportedException( "Conversion server for Raw type " + rawFileType + " is not supported." );
      PipeName = pipeNamePrefix + "_" + Guid.NewGuid().ToString();
      this.ServerProgPath = GetServerProgPath( serverProgName );
      if( this.ServerProgPath == null ) throw new NotSupportedException( "Server program (" + serverProgName + ") cannot be found" );
      this.bkgndWkr = bw;
      this.cvtStatus = status;
      this.RawFileTypeAcceptable = rawFileType;
      this.HasMultiMeasure = true;
      this.HasAnnot = true;
      this.TakeBackup = true;
      this.PercentIntensityCutoff = null;
      this.IsOutputFileSeparateByMeasurementFunction = false;
      this.Waters_ForceToSeparatePosNegMsFunctions = false;
      this.Waters_ForceTentativelyAssignPolarityToDualMsFunctions = false;
      this.Waters_ForceToSeparateMsFunctionsExceptTargetMonitoring = false;
      this.Waters_ForceToSuppressMsLevelAssignmentFromCollisionEnergyForMultipleTofMsFunctions = false;
      this.ABWiff_ForceToSeparateMsFunctons = false;
    }

    /// <summary>
    /// Takes the defaults from the constructor chain, then overrides the five options given,
    /// leaving the Waters and ABWiff switches false.
    /// </summary>
    public ABFCvtClientProc( RawFileType rawFileType, BackgroundWorker bw, RDAM_CONVERT_PROCESS_STATUS status, float? percentIntensityCutoff, bool takeBackup, bool hasAnnotation, bool hasMultiMeasure, bool isSeparateFiles )
      : this( rawFileType, bw, status ) {
      this.HasMultiMeasure = hasMultiMeasure;
      this.HasAnnot = hasAnnotation;
      this.TakeBackup = takeBackup;
      this.PercentIntensityCutoff = percentIntensityCutoff;
      this.IsOutputFileSeparateByMeasurementFunction = isSeparateFiles;
    }

    /// <summary>
    /// Returns the first existing path among these: the name as given, then the calling assembly's
    /// folder and a subfolder named after the program without its extension, then the same two
    /// under the fixed install folder. Returns null when none of them exists.
    /// </summary>
    public static string GetServerProgPath( string serverProgName ) {
      // The full path, since a bare name is looked up on PATH, not in the current folder, when started.
      if( File.Exists( serverProgName ) ) return Path.GetFullPath( serverProgName );   // 普通はフルパスで指定されていないので
      // baseName drops any directory from the argument, and dirName is the name without its
      // extension, used as the subfolder to search; e.g. "x\Svr.exe" gives "Svr.exe" and "Svr".
      string baseName = Path.GetFileName( serverProgName );
      string dirName = Path.GetFileNameWithoutExtension( serverProgName );
      // 呼んだ側のアセンブリのパスを基準に探す（アプリケーション内にバンドルされている場合に効く）
      string applPath = Path.GetDirectoryName( System.Reflection.Assembly.GetCallingAssembly().Location );
      string svrPath = Path.Combine( applPath, baseName );
      if( File.Exists( svrPath ) ) return svrPath;
      svrPath = Path.Combine( Path.Combine( applPath, dirName ), baseName );
      if( File.Exists( svrPath ) ) return svrPath;
      // さらに、デフォルトのインストール先に何か該当するものがあるかどうかを見る
      // サーバはバージョンアップで入れ替わると思われるので、固定されるアドレスで
      string defApplPath = @"C:\Program Files\Telrarel\";
      svrPath = Path.Combine( defApplPath, baseName );
      if( File.Exists( svrPath ) ) return svrPath;
      svrPath = Path.Combine( Path.Combine( defApplPath, dirName ), baseName );
      if( File.Exists( svrPath ) ) return svrPath;
      // もう諦める
      return null;
    }

    /// <summary>
    /// True exactly when GetServerProgPath resolves the name to an existing file.
    /// </summary>
    public static bool IsAvailable( string serverProgName ) {
      string pgmPath = GetServerProgPath( serverProgName );
      if( pgmPath == null ) return false;
      return true;
    }

    public static bool IsAvailable( RawFileType rawFileType ) {
      return IsAvailable( RawFileTypeInfo.GetConversionServerProgName( rawFileType ) );
    }

    /// <summary>
    /// Queues one session per source, each writing to destDir plus the source name without
    /// extension plus ".abf"; e.g. "d:\in\run1.raw" becomes destDir\run1.abf.
    /// </summary>
    public ABFConverterResult ConvertOneToOneAsSameName( string[] srcPaths, string destDir, bool overwrite ) {
      this.forceOverwrite = overwrite;
      this.appendMode = false;
      this.mergeIntoSingleOutput = false;
      this.inOutFilesQueue = new Queue<InOutFiles>();
      foreach( string srcPath in srcPaths ) {
        string fname = Path.GetFileNameWithoutExtension( srcPath );
        string dpath = Path.Combine( destDir, fname ) + ".abf";
        inOutFilesQueue.Enqueue( new InOutFiles( srcPath, dpath ) );
      }
      return requestConversion();
    }
    /// <summary>
    /// A single source to an explicit destination, whose extension must still pass the
    /// checkParameters list.
    /// </summary>
    public ABFConverterResult ConvertOneToOne( string srcPath, string destPath, bool overwrite ) {
      this.forceOverwrite = overwrite;
      this.appendMode = false;
      this.mergeIntoSingleOutput = false;
      this.inOutFilesQueue = new Queue<InOutFiles>();
      inOutFilesQueue.Enqueue( new InOutFiles( srcPath, destPath ) );
      return requestConversion();
    }
    /// <summary>
    /// Appends to destPath, so an existing file is allowed there; forceOverwrite keeps its earlier
    /// value and is still sent as OVRWT.
    /// </summary>
    public ABFConverterResult ConvertOneToAppend( string srcPath, string destPath ) {
      this.appendMode = true;
      this.mergeIntoSingleOutput = false;
      this.inOutFilesQueue = new Queue<InOutFiles>();
      inOutFilesQueue.Enqueue( new InOutFiles( srcPath, destPath ) );
      return requestConversion();
    }
    /// <summary>
    /// All sources go into one InOutFiles, so the server gets a single session with several IF
    /// lines and MRGONE set.
    /// </summary>
    public ABFConverterResult ConvertManyToOne( string[] srcPaths, string destPath, bool overwrite ) {
      this.forceOverwrite = overwrite;
      this.appendMode = false;
      this.mergeIntoSingleOutput = true;
      this.inOutFilesQueue = new Queue<InOutFiles>();
      inOutFilesQueue.Enqueue( new InOutFiles( srcPaths, destPath ) );
      return requestConversion();
    }
    /// <summary>
    /// Same as ConvertManyToOne, but appending to destPath, which may already exist.
    /// </summary>
    public ABFConverterResult ConvertManyToAppend( string[] srcPaths, string destPath ) {
      this.appendMode = true;
      this.mergeIntoSingleOutput = true;
      this.inOutFilesQueue = new Queue<InOutFiles>();
      inOutFilesQueue.Enqueue( new InOutFiles( srcPaths, destPath ) );
      return requestConversion();
    }

    /// <summary>
    /// A parameter error found by checkParameters is returned without starting the server; its
    /// warnings are added to the conversion's result.
    /// </summary>
    private ABFConverterResult requestConversion() {
      // The order matters: validation may trim InFiles before the server starts, and the server
      // must be running before the client can connect to its pipe.
      ABFConverterResult abfres = checkParameters();
      if( !SILENT ) Console.WriteLine( "[cc]checkParam: ret={0}\nMsg: {1}", abfres.Status, abfres.Message );
      if( abfres.IsError ) return abfres;
      // Kept aside because abfres is reassigned by the later steps, so the validation warnings
      // would otherwise be lost.
      ABFConverterResult paramRes = abfres;
      abfres = invokeCvtServerProcess();
      if( !SILENT ) Console.WriteLine( "[cc]invokeSvr: ret={0}\nMsg: {1}", abfres.Status, abfres.Message );
      if( abfres.IsError ) return abfres;
      abfres = clientProcessCaller();
      if( !SILENT ) Console.WriteLine( "[cc]clientCall: ret={0}\nMsg: {1}", abfres.Status, abfres.Message );
      if( paramRes.IsWarning ) abfres.warning( paramRes.Message.TrimEnd() );
      // Releases the Process handle; the client loop has already finished by this point.
      cvtServerProc.Dispose();
      return abfres;
    }

    /// <summary>
    /// Checks each queued group in order. A missing output path, missing inputs, unresolved input
    /// files or a blocking type mismatch returns at once. The other errors accumulate and stop the
    /// check after that group.
    /// </summary>
    private ABFConverterResult checkParameters() {
      ABFConverterResult abfres = new ABFConverterResult();

      if( inOutFilesQueue == null || inOutFilesQueue.Count == 0 ) {
        abfres.parameterError( "Input/Output files list is missing or empty" );
        return abfres;
      }

      foreach( InOutFiles iof in inOutFilesQueue ) {
        if( iof.OutFile == null || iof.OutFile == "" ) {
          abfres.parameterError( "Output file path is not specified" );
          return abfres;
        }
        // Path.GetDirectoryName of a bare file name is empty, and Directory.Exists rejects that,
        // so the output path needs a directory part.
        if( !Directory.Exists( Path.GetDirectoryName( iof.OutFile ) ) ) {
          abfres.parameterError( "Directory of output file does not exist" );
        }
        string ext = Path.GetExtension( iof.OutFile ).ToUpper();
        bool isAcceptExt = false;
        // With no extension, only a path ending in _ABFs is accepted; e.g. out.abf gives .ABF and
        // passes, while out.txt gives .TXT and fails.
        if( ext == "" )
          isAcceptExt = Regex.IsMatch( iof.OutFile, "_ABFs$" );
        else
          isAcceptExt = acceptableExtensions.Any( x => x == ext );
        if( !isAcceptExt ) {
          abfres.parameterError( "Extension " + ext + " is not acceptable" );
        }
        // An existing directory is accepted only when output is split by measurement function.
        if( Directory.Exists( iof.OutFile ) && !IsOutputFileSeparateByMeasurementFunction ) {
          abfres.parameterError( "Output file path is already used as Directory name" );
        }
        // An existing file passes only when overwrite or append is set.
        if( File.Exists( iof.OutFile ) && !forceOverwrite && !appendMode ) {
          abfres.parameterError( "Output file already exists while not overwrite nor append mode" );
        }
        if( iof.InFiles == null || iof.InFiles.Length == 0 ) {
          abfres.parameterError( "Input file(s) to be coverted has not been specified" );
          return abfres;
        }

        List<string> invalidList = new List<string>();
        List<string> mismatchList = new List<string>();
        List<string> acceptedList = new List<string>();
        // Each input is sorted into one of three lists: missing (neither a file nor a directory),
        // of the expected raw type, or of another type.
        foreach( string inFile in iof.InFiles ) {
          if( !File.Exists( inFile ) && !Directory.Exists( inFile ) ) {
            invalidList.Add( inFile );
          }
          else if( rawTypeDict.CheckType_RawType( inFile, true ) == RawFileTypeAcceptable ) {
            acceptedList.Add( inFile );
          }
          else {
            mismatchList.Add( inFile );
          }
        }
        // Missing inputs take precedence; mismatches are considered only when every input exists.
        if( invalidList.Count > 0 ) {
          abfres.parameterError( "Unable to find the following input file(s):\n" + string.Join( "\n", invalidList.ToArray() ) );
        }
        else if( mismatchList.Count > 0 ) {
          // Mismatched inputs are dropped with a warning only outside merge and append mode, and
          // only when at least one input matches. For example, a group A, B, C where only B
          // mismatches keeps A and C. Otherwise any mismatch is an error.
          if( !mergeIntoSingleOutput && !appendMode && acceptedList.Count > 0 ) {
            abfres.warning( "(Warn) Following file(s) are skipped due to Raw file type mismatch:\n" + string.Join( "\n", mismatchList.ToArray() ) );
            // Replaces the group's inputs inside the queue, so the server is sent only the
            // matching files.
            iof.InFiles = acceptedList.ToArray();
          } else {
            abfres.parameterError( "(Err) Unable to convert due to Raw file type mismatch:\n" + string.Join( "\n", mismatchList.ToArray() ) );
          }
        }
        if( abfres.IsError ) return abfres;
      }
      return abfres;
    }

    /// <summary>
    /// Builds the command line as the pipe name followed by one space-separated switch per true
    /// option, e.g. "name_guid NoMergePosNegMsFunc", then starts the server. A Win32Exception from
    /// Start becomes a runtime error.
    /// </summary>
    private ABFConverterResult invokeCvtServerProcess() {
      ABFConverterResult abfres = new ABFConverterResult();
      cvtServerProc = new Process();
      cvtServerProc.StartInfo.FileName = ServerProgPath;
      cvtServerProc.StartInfo.Arguments = PipeName;
      // Shell execution with a window cannot be combined with stream redirection, so debug mode
      // sets no redirection.
      if( DEBUG ) {
        cvtServerProc.StartInfo.Arguments += " DEBUG";
        cvtServerProc.StartInfo.UseShellExecute = true;
        cvtServerProc.StartInfo.CreateNoWindow = false;
      }
      else {
        // Redirected, windowless and hidden, so the server runs without a visible console.
        cvtServerProc.StartInfo.RedirectStandardInput = true;
        cvtServerProc.StartInfo.RedirectStandardOutput = true;
        cvtServerProc.StartInfo.RedirectStandardError = true;
        cvtServerProc.StartInfo.UseShellExecute = false;
        cvtServerProc.StartInfo.CreateNoWindow = true;
        cvtServerProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
      }
      if( ABWiff_ForceToSeparateMsFunctons ) {
        cvtServerProc.StartInfo.Arguments += " NoMergeScanMsFunc";
      }
      if (Waters_ForceToSeparatePosNegMsFunctions)
      {
        cvtServerProc.StartInfo.Arguments += " NoMergePosNegMsFunc";
      }
      if (Waters_ForceTentativelyAssignPolarityToDualMsFunctions)
      {
        cvtServerProc.StartInfo.Arguments += " ForceAssignTentativePolarity";
      }
      if (Waters_ForceToSeparateMsFunctionsExceptTargetMonitoring)
      {
        cvtServerProc.StartInfo.Arguments += " NoMergeScanMsFunc";
      }
      if (Waters_ForceToSuppressMsLevelAssignmentFromCollisionEnergyForMultipleTofMsFunctions)
      {
        cvtServerProc.StartInfo.Arguments += " NoAssignMsLevelFromCollisionEnergy";
      }
      if (IsOutputFileSeparateByMeasurementFunction)
      {
        cvtServerProc.StartInfo.Arguments += " IsOutputFileSeparateByMeasurementFunction";
      }
      try {
        cvtServerProc.Start();
      }
      catch( Win32Exception e1 ) {
        string msg = "Unable to invoke Conversion Server:\nProgram: " + ServerProgPath +
                      "\nError: " + e1.Message + "Code=" + e1.NativeErrorCode.ToString();
        if( !SILENT ) Console.WriteLine( "[cc]" + msg );
        abfres.runtimeError( msg );
        abfres.innerException = e1;
      }
      return abfres;
    }

    //
    //  クライアントプロセスの主エントリ
    //  bkgndWkrが与えられている場合は非同期処理なので別スレッドで以下を実行し、
    //  コールバック側は非同期スレッドが終了してくれるまで待っている。
    //  キャンセルされた場合はこちらで処理する
    //
    private bool conversionRunning;
    /// <summary>
    /// Shared with actualClientProcess, which adds the errors and warnings from server messages to
    /// it; conversionRunning above is the flag the polling loop waits on.
    /// </summary>
    private ABFConverterResult abfConverterResult;
    private Thread converterThread;
    /// <summary>
    /// Without a BackgroundWorker, the loop runs on the calling thread. With one, it runs on a
    /// worker thread while this thread polls every 500 ms for cancellation or for conversionRunning
    /// to go false. An IOException on the synchronous path becomes a runtime error.
    /// </summary>
    private ABFConverterResult clientProcessCaller() {
      abfConverterResult = new ABFConverterResult();
      try {
        if( bkgndWkr != null ) {
          // Cleared so that a message from an earlier conversion on this instance is not reported
          // again.
          errorMessageInActualClientProcess = null;
          innerExceptionInActualClientProcess = null;
          converterThread = new Thread( actualClientProcessInDifferentThread );
          // Set before Start, so a worker that finishes very quickly clears it for good.
          conversionRunning = true;
          converterThread.Start();
          while( conversionRunning ) {
            // On cancel, the worker thread is aborted, a server that is still running is killed,
            // and the result gets a "Cancel requested" error.
            if( bkgndWkr.CancellationPending ) {
              converterThread.Abort();
              if( !cvtServerProc.HasExited ) cvtServerProc.Kill();
              conversionRunning = false;
              if( !SILENT ) Console.WriteLine( "[cc]Cancel requested" );
              abfConverterResult.runtimeError( "Cancel requested" );
              break;
            }
            Thread.Sleep( 500 );
          }
          // An exception on the worker thread cannot reach this thread, so its message and object
          // are carried back through these two fields.
          if( errorMessageInActualClientProcess != null ) {
            abfConverterResult.runtimeError( errorMessageInActualClientProcess );
            abfConverterResult.innerException = innerExceptionInActualClientProcess;
          }
          if( !SILENT ) Console.WriteLine( "[cc]Return from clientProcessCaller w/bgWkr" );
        }
        else {
          actualClientProcess();
        }
        return abfConverterResult;
      } catch( IOException e ) {
        String msg = "IOException occurred at Conversion client;\n" + e.Message;
        if( !SILENT ) Console.WriteLine( "[cc]" + msg );
        abfConverterResult.runtimeError( msg );
        abfConverterResult.innerException = e;
        return abfConverterResult;
      }
    }
    private string errorMessageInActualClientProcess;
    private Exception innerExceptionInActualClientProcess;
    /// <summary>
    /// Catches every exception, so a failure still clears conversionRunning and ends the caller's
    /// wait, with the message left for clientProcessCaller.
    /// </summary>
    private void actualClientProcessInDifferentThread() {
      try {
        actualClientProcess();
      }
      catch( Exception ex ) {
        errorMessageInActualClientProcess = ex.Message;
        innerExceptionInActualClientProcess = ex;
        conversionRunning = false;
        if( !SILENT ) Console.WriteLine( "Exception in actualClientProcessInDifferentThread;\n{0}", ex.Message );
      }
    }

    /// <summary>
    /// Listens until the server sends SVR TERM, the pipe closes (ReadLine returns null), or RDY
    /// arrives with no session left. Connect waits for the server to create the pipe as long as
    /// the server runs.
    /// </summary>
    private void actualClientProcess() {
      // Set here as well, so the synchronous path also marks the loop as running.
      conversionRunning = true;
      if( !SILENT ) Console.WriteLine( "[cc]clientProcess started" );
      namedPipeClientStream = new NamedPipeClientStream( ".", PipeName, PipeDirection.InOut );
      using( namedPipeClientStream ) {
        while( true ) {
          try { namedPipeClientStream.Connect( 500 ); break; }
          catch( TimeoutException ) {
            // This IOException reaches clientProcessCaller on the synchronous path, or
            // actualClientProcessInDifferentThread on the worker thread.
            if( cvtServerProc.HasExited ) throw new IOException( "Conversion server exited before opening its pipe" );
          }
        }
        using( strmRdr = new StreamReader( namedPipeClientStream ) )
        using( strmWtr = new StreamWriter( namedPipeClientStream ) ) {
          // Each command line reaches the server as soon as it is written instead of waiting in
          // the writer's buffer.
          strmWtr.AutoFlush = true;
          bool terminateListening = false;
          while( !terminateListening ) {
            string msg = strmRdr.ReadLine();
            if( msg == null ) {
              if( !SILENT ) Console.WriteLine( "[cc]Null message received to Conversion client" );
              terminateListening = true;
              break;
            }
            if( !SILENT ) Console.WriteLine( "[cc]Recv Msg: {0}", msg );
            // Messages are tab-separated, with the kind in w[0], the subtype in w[1] and the value
            // in w[2]; e.g. "PRC\tPRGRS\t42" gives kind PRC, subtype PRGRS and value 42.
            string[] w = msg.Split( '\t' );
            switch( w[0] ) {
              case "SVR":
                switch( w[1] ) {
                  case "START":
                    if( !SILENT ) Console.WriteLine( "[cc]Start the Server" );
                    break;
                  case "TERM":
                    if( !SILENT ) Console.WriteLine( "[cc]Terminate the Server" );
                    terminateListening = true;
                    break;
                }
                break;
              // Each RDY starts the next queued session; when none is left, listening ends.
              case "RDY":
                if( !StartNewSessionBySendingParams() )
                  terminateListening = true;
                break;
              case "PRC":
                switch( w[1] ) {
                  case "STATUS":
                    switch( w[2] ) {
                      case "Start":
                        prevPctProgress = -1;
                        if( bkgndWkr != null ) {
                          cvtStatus.stage = RDAM_CONVERT_PROCESS_STAGE.Started;
                          bkgndWkr.ReportProgress( 0, cvtStatus );
                        }
                        break;
                      case "Complete":
                        if( bkgndWkr != null ) {
                          // 終了を通知する時にプログレスバーが100%にならないことがある。
                          // とにかく，サーバーから終了通知が来たときには必ず100%の通知をここで明示的に送る
                          cvtStatus.stage = RDAM_CONVERT_PROCESS_STAGE.Completed;
                          bkgndWkr.ReportProgress( 100, cvtStatus );
                        }
                        break;
                    }
                    break;
                  case "PRGRS":
                    try {
                      // Out-of-range values are clamped, e.g. 120 becomes 100 and -5 becomes 0; a
                      // value that fails to parse, or a missing field, is dropped by the empty
                      // catch.
                      int pct = int.Parse( w[2] );
                      if( pct < 0 ) pct = 0;
                      if( 100 < pct ) pct = 100;
                      // Only changes are reported: 42, 42, 43 reports 42 and then 43. The last
                      // value is stored even without a BackgroundWorker.
                      if( pct != prevPctProgress ) {
                        if( bkgndWkr != null )
                          bkgndWkr.ReportProgress( pct, cvtStatus );
                        prevPctProgress = pct;
                      }
                    }
                    catch {
                    }
                    break;
                  case "INF":
                    // Records which input the server is working on, so later progress reports
                    // carry it in the status object.
                    currentDataFile = w[2];
                    if( bkgndWkr != null )
                      cvtStatus.file = currentDataFile;
                    break;
                }
                break;
              case "ERR":
                switch( w[1] ) {
                  case "CVT":
                    abfConverterResult.runtimeError( w[2] );
                    // サーバ側がエラーで落ちた場合 terminateListening = true にしてはいけないことに注意
                    // 始めの時点で複数ファイルを入力した場合は続きの要求がある。単独でも引き続き次のセッションが始まるかもしれない。
                    break;
                  case "OUTFAIL":
                  case "NOTFOUND":
                  case "IVLDPRM":
                    // Recorded as parameter errors, unlike CVT, which is a runtime error; neither
                    // of them ends listening.
                    abfConverterResult.parameterError( w[2] );
                    break;
                }
                break;
              case "WRN":
                // Warnings accumulate in the same result object as errors.
                abfConverterResult.warning( w[2] );
                break;
            }
          }
          if( !SILENT ) Console.WriteLine( "[cc]>> terminate listening at client" );
        }
      }
      if( !SILENT ) Console.WriteLine( "[cc]clientProcess exiting" );
      // Clearing the flag here ends the polling loop in clientProcessCaller once the loop has
      // exited normally.
      conversionRunning = false;
    }

    /// <summary>
    /// Dequeues the next group and sends it as NEW, the OPT lines, one IF per input, OF and finally
    /// GO. Returns false without sending anything when the queue is empty.
    /// </summary>
    private bool StartNewSessionBySendingParams() {
      if( inOutFilesQueue.Count == 0 ) {
        return false;
      }
      InOutFiles iof = inOutFilesQueue.Dequeue();
      if( !SILENT ) Console.WriteLine( "[cc]Start a new Session" );
      strmWtr.WriteLine( "NEW" );

      if( !SILENT ) Console.WriteLine( "[cc]Sending Parameters" );
      strmWtr.WriteLine( "OPT\tMRGONE\t{0}", mergeIntoSingleOutput ? "T" : "F" );
      strmWtr.WriteLine( "OPT\tAPND\t{0}", appendMode ? "T" : "F" );
      strmWtr.WriteLine( "OPT\tOVRWT\t{0}", forceOverwrite ? "T" : "F" );
      strmWtr.WriteLine( "OPT\tMLTMES\t{0}", HasMultiMeasure ? "T" : "F" );
      strmWtr.WriteLine( "OPT\tANNOT\t{0}", HasAnnot ? "T" : "F" );
      strmWtr.WriteLine( "OPT\tBKUP\t{0}", TakeBackup ? "T" : "F" );
      // e.g. a cutoff of 5.5 is sent as 5.5, while 100 or -1 is sent as -1.
      if( PercentIntensityCutoff == null || PercentIntensityCutoff.Value < 0.0f || 100.0f <= PercentIntensityCutoff.Value )
        strmWtr.WriteLine( "OPT\tCUTOFF\t-1" );      // 値が不当な場合はカットなしと見做す
      else
        strmWtr.WriteLine( "OPT\tCUTOFF\t{0}", PercentIntensityCutoff.Value );
      strmWtr.WriteLine( "OPT\tSEPFL\t{0}", IsOutputFileSeparateByMeasurementFunction ? "T" : "F" );


      // These are the inputs left after checkParameters, which may have dropped mismatched files.
      foreach( string inFile in iof.InFiles ) {
        strmWtr.WriteLine( "IF\t{0}", inFile );
      }
      strmWtr.WriteLine( "OF\t{0}", iof.OutFile );

      if( !SILENT ) Console.WriteLine( "[cc]Sending GO Message" );
      strmWtr.WriteLine( "GO" );
      return true;
    }

    /// <summary>
    /// Joins the temp folder with the output's name without its extension, e.g. "d:\x\out.abf"
    /// gives the temp folder plus "out"; a null or empty path throws ArgumentException.
    /// </summary>
    public static string GetPathNameOnTemporalDir( string outputPath ) {
      if( outputPath == null || outputPath == "" )
        throw new ArgumentException();
      return Path.Combine( Path.GetTempPath(), Path.GetFileNameWithoutExtension( outputPath ) );
    }
    public static bool IsOutputPathWritable( string outputPath ) {
      string message;
      return IsOutputPathWritable( outputPath, out message );
    }
    /// <summary>
    /// Tests whether writing is possible without changing any content. An existing file is opened
    /// for append and closed again; a new path is created and then deleted. Any exception's message
    /// is returned in message.
    /// </summary>
    public static bool IsOutputPathWritable( string outputPath, out string message) {
      message = "";
      if( outputPath == null ||
          outputPath == "" ) {
        message = "Missing output path";
        return false;
      }
      if( Directory.Exists( outputPath ) ) {
        message = "Already exists as a Directory";
        return false;
      }
      if( File.Exists( outputPath ) ) {
        // そのファイルへのアペンド書込みが，排他禁止モードで可能かどうかを確認する。
        // 当然ファイルの記録フォーマットを感知する必要はない。
        try {
          using( FileStream fs = new FileStream( outputPath, FileMode.Append, FileAccess.Write ) ) {
          }
        }
        catch( Exception ex ) {
          message = ex.Message;
          return false;
        }
      }
      else {
        try {
          // Creating and then deleting shows that the directory accepts a new file, and on success
          // no test file is left behind.
          File.Create( outputPath ).Close();
          File.Delete( outputPath );
        }
        catch( Exception ex ) {
          message = ex.Message;
          return false;
        }
      }
      return true;
    }

    // inner Class
    internal class InOutFiles {
      /// <summary>
      /// One server session's files: InFiles become the IF lines and OutFile the OF line. InFiles
      /// is assignable because checkParameters may narrow it to the matching inputs.
      /// </summary>
      internal string[] InFiles;
      internal string OutFile;
      internal InOutFiles( string inFile, string outFile ) {
        InFiles = new string[] { inFile };
        OutFile = outFile;
      }
      internal InOutFiles( string[] inFiles, string outFile ) {
        InFiles = inFiles;
        OutFile = outFile;
      }
    }
  }
}
