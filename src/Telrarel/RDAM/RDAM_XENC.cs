using System;


namespace Telrarel.RDAM
{
	/// <summary>
	/// Data segment class for ENCapsulated data, which acts as a header to the
	/// sub segments of XAL(XENC ATTR LIST, XFTV(XENC FILE TYPE VERSION), XAS(XENC ANL SECTION),
	/// and XMS(XENC MSCAL SECTION).
	/// 
	/// Onion-based layer structure is diagrammed as follows:
	/// 
	/// <code>
	///       ENCapsulated D.S. 
	///  |---------------------------|   XENC
	///  | |-----------------------| |
	///  | |   Attribute List D.S. | |   XAL
	///  | |-----------------------| |
	///  | |-----------------------| |
	///  | |   FTV by XENC D.S.    | |   XFTV
	///  | |-----------------------| |
	///  | |-----------------------| |   XAS
	///  | |  Anl Section D.S.     | |
	///  | | |-------------------| | |
	///  | | | XVLS              | | |
	///  | | |-------------------| | |
	///  | | |-------------------| | |
	///  | | | XSPECTRA          | | |
	///  | | |-------------------| | |
	///  | |-----------------------| |
	///  |---------------------------|
	/// </code>
	/// 
	/// </summary>
	internal class RDAM_XENC : RDAMfileDataBlock
	{
        /// <summary>
        /// Writes (when creating) or reads the encapsulated data and its sub segments
        /// </summary>
        /// <param name="facc"></param>
        /// <param name="xal"></param>
        /// <param name="ftv"></param>
        /// <param name="compat"></param>
        internal RDAM_XENC(RDAMfileDataAccess facc, RDAM_XAL xal, RDAM_FTV ftv, RDAM_FILE_COMPAT compat)
            : base(0, facc, xal) {
            if (RDAMfileDataAccess.DEBUG) 
            {
                Console.WriteLine("%%%% called RDAM_ENC constructor: isCreate={0}", facc.IsCreate);
            }
            // A file cannot be created without a known compatibility type, because SetFtype needs
            // it.
            if (facc.IsCreate && compat == RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK)
            {
                throw (new System.ArgumentException("compat must be specified when IsCreate is true"));
            }
            fpos_XENC = fpos;
            // When creating, FTV and XAL are written before any sub-sections are built.
            if (facc.IsCreate)
            {
                ftv.Write();
                xal.Write();
            }
            facc.XFTV = ftv;
            // The file type is saved as XFtype before FTV is replaced by a new instance at this
            // block's position.
            facc.XFtype = facc.Ftype;
            facc.FTV = new RDAM_FTV(fpos, facc, compat);
            if (facc.IsCreate)
            {
                facc.SetFtype(compat);
                facc.MakeSubSections();
                facc.actualWrite();
                if (RDAMfileDataAccess.DEBUG)
                {
                    Console.WriteLine("%% calling actualWrite from XENC constructor");
                }
            }
            else
            {
                facc.actualRead();
            }
        }
        internal RDAM_XENC(RDAMfileDataAccess facc, RDAM_XAL xal, RDAM_FTV ftv) :
            this(facc, xal, ftv, RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK)
        {
        }

        /// <summary>
        /// after NxAP--EOS
        /// </summary>
        internal void WriteTerm()
        {
            // XAS must directly follow XENC. Any other arrangement is rejected.
            if (next == facc.XAS)
            {
                // EOS is written, and the next position updated, only when XAS reports that it has
                // changed.
                if (facc.XAS.IsUpdateNeeded()) {
                    facc.WriteEOS();
                    next.UpdateFposByCurrent();
                }
                if (RDAMfileDataAccess.DEBUG)
                {
                    Console.WriteLine("# XENC WriteTerm: curr file Pos={0}, next={1}", facc.Position, next.GetType().ToString());
                }
            }
            else
            {
                throw (new InvalidOperationException("Wrong data segment arrangement: XAS must succeed XENC"));
            }
        }

        internal override void Dump()
        {
            base.Dump();
            Console.WriteLine("--- Dump of the "+ "Encapsulated" + " data ---");
        }
        internal void dbg(string msg)
        {
            Console.WriteLine(">> {0}\n pos={1} fpos_XENC={2}", msg, fpos, RDAMfileDataBlock.fpos_XENC);
            base.Dump();
        }
	}
}
