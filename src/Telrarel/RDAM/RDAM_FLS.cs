/*
 * Reads and writes a 24-byte file block holding three 8-byte signed positions, of the RDS, VLS and
 * PDS blocks, kept in position fields shared through the base block class. The constructor records
 * its own file position as the shared FLS position. Write serialises the three positions only when
 * they differ from the values last read or written, then restores the stream position. ReadUpdate
 * loads the positions and hands them to the three block objects.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.IO;

namespace Telrarel.RDAM
{
    /// <summary>
    ///     RDAM・FLSブロック」データアクセスレイアウト
    /// </summary>
    public class RDAM_FLS : RDAMfileDataBlock
    {
      // //////////////////////////////////////////////////
      //
      // 構成定義
      //
      protected const int len_fposImg = 8;
      /// <summary>
      /// Three positions of len_fposImg bytes each, so 3 × 8 = 24 bytes.
      /// </summary>
      protected const int len_FLS = len_fposImg * 3;
      // この中は8バイトの符号付整数３つ。RDS・VLS・PDSへのポインタ

      /// <summary>
      ///     アップデートチェック用
      /// </summary>
      /// <remarks>Writeで値が変化しない時は書込みを行わない</remarks>
      private long        prev_RDS = -1,
                    prev_VLS = -1,
                    prev_PDS = -1;

      /// <summary>
      ///     FLSコンストラクタ .
      /// </summary>
      /// <param name="facc">アクセスファイルハンドル</param>
      /// <param name="prev">直前に置かれているもの</param>
      internal RDAM_FLS(RDAMfileDataAccess facc, RDAMfileDataBlock prev)
            : base(len_FLS, facc, prev)
      {
         // This block keeps its own byte image, which Write fills and Read parses.
         img = new byte[len]; // FLSがデータを持つ
         RDAMfileDataBlock.fpos_FLS = fpos;
      }

      /// <summary>
      ///     書込み .
      /// </summary>
      /// <remarks>抽象の実装.必ず実装すること.</remarks>
      public override void Write()
      {
         // Skipped when nothing has changed since the last Read or Write; the -1 starting values
         // make the first Write go ahead unless all three positions are -1.
         if( fpos_RDS == prev_RDS && fpos_VLS == prev_VLS && fpos_PDS == prev_PDS ) {
           // 書込みしなくて良い
           return;
         }
         prev_RDS = fpos_RDS;
         prev_VLS = fpos_VLS;
         prev_PDS = fpos_PDS;
         // Saved so the caller's stream position can be restored after the block is written.
         long curPos = facc.Position;
         //
         // 普通の実装
         //
         if( RDAMfileDataAccess.DEBUG ) {
           Console.WriteLine( ">>> Writing FLS, CurPos={0}", curPos );
           this.Dump();
         }
         int j;
         int i;
         byte[] rdsPos = BitConverter.GetBytes( fpos_RDS );
         // The bytes go in RDS, VLS, PDS order at offsets 0, 8 and 16, in BitConverter's machine
         // byte order; i carries on across the three loops.
         for( j = i = 0; j < rdsPos.Length; ++j, ++i )
           img[i] = rdsPos[j];
         byte[] vlsPos = BitConverter.GetBytes( fpos_VLS );
         for( j = 0; j < vlsPos.Length; ++j, ++i )
           img[i] = vlsPos[j];
         byte[] pdsPos = BitConverter.GetBytes( fpos_PDS );
         for( j = 0; j < pdsPos.Length; ++j, ++i )
           img[i] = pdsPos[j];
         base.Write();
         facc.Seek( curPos, SeekOrigin.Begin );
      }

      /// <summary>
      ///     読込み
      /// </summary>
      /// <remarks>抽象の実装.必ず実装すること.</remarks>
      internal override void Read()
      {
         base.Read();
         // 普通の実装
         prev_RDS = fpos_RDS = BitConverter.ToInt64( img, 0 );
         prev_VLS = fpos_VLS = BitConverter.ToInt64( img, len_fposImg );
         prev_PDS = fpos_PDS = BitConverter.ToInt64( img, len_fposImg * 2 );
      }
      /// <summary>
      /// Rereads the block from the file and pushes the three positions into the given block
      /// objects.
      /// </summary>
      internal void ReadUpdate( RDAM_RDS rds, RDAM_VLS vls, RDAM_PDS pds ) {
        Read();
        rds.Fpos = fpos_RDS;
        vls.Fpos = fpos_VLS;
        pds.Fpos = fpos_PDS;
      }

      public override object GetInternalData( string key ) {
        switch( key ) {
          case "fpos_RDS":
            return fpos_RDS;
          case "fpos_VLS":
            return fpos_VLS;
          case "fpos_PDS":
            return fpos_PDS;
        }
        return base.GetInternalData( key );
      }

      /// <summary>
      ///     ダンプ表示
      /// </summary>
      /// <remarks>ダンプのテスト用ルーチン</remarks>
      internal override void Dump()
      {
         base.Dump();
            // 普通の実装
         Console.WriteLine(" fpos_RDS={0}", RDAMfileDataBlock.fpos_RDS);
         Console.WriteLine(" fpos_VLS={0}", RDAMfileDataBlock.fpos_VLS);
         Console.WriteLine(" fpos_PDS={0}", RDAMfileDataBlock.fpos_PDS);
      }
    }
}
