using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml;

namespace Telrarel.RDAM
{
/// <summary>
/// helper rewiter/reader function for serializing given (simple) object images to binary or xml file.
/// </summary>
/// <remarks>Basic/hand-made object will be possible to serialize. If you want to store some tables, you 
/// have to define all the tables and fields in your class ( like a customized dictionary class ... )</remarks>
public class XtraDataSerializer {
  
  /// <summary>
  /// do we output in binary Xml format? (true as the default for the serialization)
  /// </summary>
  public bool IsBinary {get;private set;}

  /// <summary>
  /// do we have the old type of annotation?
  /// </summary>
  public bool IsOldAnnot {get;private set;}

  /// <summary>
  /// specify the output type.
  /// </summary>
  /// <param name="isBinary"></param>
  public XtraDataSerializer(bool isBinary) {
    IsBinary = isBinary;
    IsOldAnnot = false;
  }

  /// <summary>
  /// the default constructor - as binary
  /// </summary>
  public XtraDataSerializer() : this(true) {
  }

  /// <summary>
  /// internal worker for memory stream save
  /// </summary>
  /// <param name="mstream">memory stream used as the work place</param>
  /// <param name="obj">data come from</param>
  /// <param name="isBinary">do we save in binary xml</param>
  public void Write(MemoryStream mstream, object obj, bool isBinary) {
    // The contract is built from the runtime type, so Read has to be given that same type to
    // restore the object.
    DataContractSerializer serializer = new DataContractSerializer(obj.GetType());
    if (isBinary) {
      // Flush is needed so the buffered binary XML reaches the memory stream before the caller
      // copies it.
      XmlDictionaryWriter writer =  XmlDictionaryWriter.CreateBinaryWriter(mstream);
      serializer.WriteObject(writer, obj);
      writer.Flush();
    } else {
      // The text branch writes XML directly, with no separate writer to flush.
      serializer.WriteObject(mstream, obj);
    }
  }

  /// <summary>
  /// write <paramref name="obj"/> into filestream <paramref name="fs"/> in binary mode <paramref name="isBinary"/>
  /// </summary>
  /// <param name="fs"></param>
  /// <param name="obj"></param>
  /// <param name="isBinary"></param>
  public void Write(FileStream fs, object obj, bool isBinary) {
    // The whole image is buffered in memory first and then written at the stream's current
    // position; the file stream itself is not flushed or closed.
    using (System.IO.MemoryStream mstream = new System.IO.MemoryStream()) {
      Write(mstream, obj, isBinary);
      System.Byte[] image = mstream.ToArray();
      fs.Write(image, 0, image.Length);
    }
  }
  
  /// <summary>
  /// write <paramref name="obj"/> into filestream <paramref name="fs"/> in binary mode
  /// </summary>
  /// <param name="fs"></param>
  /// <param name="obj"></param>
  public void Write(FileStream fs, object obj) {
    Write(fs, obj, this.IsBinary);
  }

  /// <summary>
  /// write <paramref name="obj"/> through <paramref name="facc"/> as VL_Data in binary mode <paramref name="isBinary"/>
  /// </summary>
  /// <param name="facc"></param>
  /// <param name="obj"></param>
  /// <param name="isBinary"></param>
  public void Write(RDAMfileDataAccess facc, object obj, bool isBinary) {
    using (System.IO.MemoryStream mstream = new System.IO.MemoryStream()) {
      Write(mstream, obj, isBinary);
      System.Byte[] image = mstream.ToArray();
      // The buffer is sized four bytes larger than the image, presumably to leave room for what
      // PackData adds.
      VL_Data outVL = new VL_Data((uint)(image.Length + 4));
      // Writing always produces the current format, so the old-format flag is cleared here.
      IsOldAnnot = false;

      // All the image are converted to the DataContract
      outVL.PackData(image, image.Length);

      facc.Write(outVL);
    }
  }
  
  /// <summary>
  /// write <paramref name="obj"/> through <paramref name="facc"/> in binary mode
  /// </summary>
  /// <param name="facc"></param>
  /// <param name="obj"></param>
  public void Write(RDAMfileDataAccess facc, object obj) {
    Write(facc, obj, this.IsBinary);
  }

  /// <summary>
  /// write <paramref name="obj"/> into output ary <paramref name="outAry"/> in binary mode <paramref name="isBinary"/>
  /// </summary>
  /// <param name="outAry"></param>
  /// <param name="obj"></param>
  /// <param name="isBinary"></param>
  public void Write(out byte[] outAry, object obj, bool isBinary) {
    using (System.IO.MemoryStream mstream = new System.IO.MemoryStream()) {
      Write(mstream, obj, isBinary);
      outAry = mstream.ToArray();
    }
  }
  
  /// <summary>
  /// write <paramref name="obj"/> into output ary <paramref name="outAry"/> in binary mode
  /// </summary>
  /// <param name="outAry"></param>
  /// <param name="obj"></param>
  public void Write(out byte[] outAry, object obj) {
    Write(out outAry, obj, this.IsBinary);
  }
  
  /// <summary>
  /// internal worker for memory stream save
  /// </summary>
  /// <param name="mstream">memory stream used as the work place</param>
  /// <param name="objType">object type being restored</param>
  /// <param name="isBinary">do we read from binary xml</param>
  public object Read(MemoryStream mstream, Type objType, bool isBinary) {
    DataContractSerializer deser = new DataContractSerializer(objType);
    if (isBinary) {
      // Maximal quotas, as text mode has, and no shared dictionary; the reader has to match the
      // plain CreateBinaryWriter call used by Write.
      XmlDictionaryReader reader = XmlDictionaryReader.CreateBinaryReader(mstream, null, XmlDictionaryReaderQuotas.Max);
      return deser.ReadObject(reader);
    } else {
      return deser.ReadObject(mstream);
    }
  }

  /// <summary>
  /// read binary image from filestream <paramref name="fs"/> in binary mode <paramref name="isBinary"/> 
  /// and restore the data into <paramref name="objType"/> typed obj
  /// </summary>
  /// <param name="fs"></param>
  /// <param name="objType"></param>
  /// <param name="isBinary"></param>
  public object Read(FileStream fs, Type objType, bool isBinary) {
    object obj = null;
    using (MemoryStream mstream = new MemoryStream()) {
      // Reads the rest of the file from its current position into one buffer; the length is cast
      // to int, so this needs files under 2 GB.
      int len = (int)(fs.Length - fs.Position);
      byte[] img = new byte[len];
      // A single Read call; only the bytes it read are used.
      len = fs.Read(img, 0, len);
      mstream.Write(img, 0, len);
      // Rewinds so deserialization starts at the first byte written.
      mstream.Seek (0, SeekOrigin.Begin);
      obj = Read(mstream, objType, isBinary);
    }
    return obj;
  }
  
  
  /// <summary>
  /// read binary image from filestream <paramref name="fs"/> in binary mode
  /// and restore the data into <paramref name="objType"/> typed obj
  /// </summary>
  /// <param name="fs"></param>
  /// <param name="objType"></param>
  public object Read(FileStream fs, Type objType) {
    return Read(fs, objType, this.IsBinary);
  }

  /// <summary>
  /// read binary image from <paramref name="facc"/> opened by <see cref="RDAMfileDataAccess"/> class in binary mode <paramref name="isBinary"/> 
  /// and restore the data into <paramref name="objType"/> typed obj
  /// </summary>
  /// <param name="facc">RDAMfileDataAccess instance</param>
  /// <param name="objType"></param>
  /// <param name="isBinary"></param>
  public object Read(RDAMfileDataAccess facc, Type objType, bool isBinary) {
    object obj = null;
    using (MemoryStream mstream = new MemoryStream()) {
      byte[] img = readImage(facc);
      mstream.Write(img, 0, img.Length);
      mstream.Seek (0, SeekOrigin.Begin);
      obj = Read(mstream, objType, isBinary);
    }
    return obj;
  }

  byte[] readImage(RDAMfileDataAccess facc) {
    // Saved so the old-format fallback can return to where the access object stood before this
    // read.
    long prevPos = facc.Position;
    IsOldAnnot = false;
    byte[] img;
    facc.ResetRead();
    VL_Data vl = facc.Read();
    // The first UnpackData call comes before the try, so if it fails the old-format fallback is
    // not attempted.
    vl.UnpackData();

    try {
      // If the new-format unpack throws, or if another record follows, the data is read again as
      // the old format.
      vl.UnpackData(out img);
      if (facc.Read() != null) {
        img = readOldImage(facc, prevPos);
      }
    } catch {
      img = readOldImage(facc, prevPos);
    }

    return img;
  }

  // reads the annotation image stored in the old format
  byte[] readOldImage(RDAMfileDataAccess facc, long prevPos) {
    // Returns to the saved position before ResetRead, so the fallback starts from the same place
    // as the first attempt.
    facc.Seek(prevPos, SeekOrigin.Begin);

    byte[] img;

    facc.ResetRead();
    VL_Data vl = facc.Read();
    vl.UnpackData();
    vl.UnpackData2(out img);

    // An old-format image must be the only record; anything after it is treated as a failure.
    if (facc.Read() != null) {
      throw new ApplicationException("readImage failed to retrieve annotation data");
    }

    // Set only after a successful old-format read, so callers can tell which format was loaded.
    IsOldAnnot = true;
    return img;
  }


  /// <summary>
  /// read binary image from <paramref name="facc"/> opened by <see cref="RDAMfileDataAccess"/> class
  /// and restore the data into <paramref name="objType"/> typed obj
  /// </summary>
  /// <param name="facc">RDAMfileDataAccess instance</param>
  /// <param name="objType"></param>
  public object Read(RDAMfileDataAccess facc, Type objType) {
    return Read(facc, objType, this.IsBinary);
  }

  /// <summary>
  /// read binary image from given memory stream <paramref name="img"/> in binary mode <paramref name="isBinary"/>
  /// and restore the data into <paramref name="objType"/> typed obj
  /// </summary>
  /// <returns>obj instance after deserialization</returns>
  /// <param name="img">serialized byte array</param>
  /// <param name="objType"></param>
  /// <param name="isBinary"></param>
  public object Read(byte [] img, Type objType, bool isBinary) {
    object obj = null;
    // The stream wraps the caller's array without copying it, and is positioned at zero.
    using (MemoryStream mstream = new MemoryStream(img)) {
      obj = Read(mstream, objType, isBinary);
    }
    return obj;
  }
  
  /// <summary>
  /// read binary image from memory stream  <paramref name="img"/> in binary mode
  /// </summary>
  /// <returns>obj instance after deserialization</returns>
  /// <param name="img">serialized byte array</param>
  /// <param name="objType"></param>
  public object Read(byte [] img, Type objType) {
    return Read(img, objType, this.IsBinary);
  }

  /// <summary>
  /// for testing: test memory stream support write/read cycle integrity, given <paramref name="isBinary"/>
  /// </summary>
  /// <returns>restored object, if there are no problem!</returns>
  /// <param name="obj">original object to be serialized</param>
  /// <param name="objType">object's type</param>
  /// <param name="isBinary">do we test for the binary cycle?</param>
  static public Object WriteReadTest(Object obj, Type objType, bool isBinary) {
    XtraDataSerializer xds = new XtraDataSerializer(isBinary);
    Object newObj = null;
    using (MemoryStream mstream = new MemoryStream()) {
      // Rewinding is required; without it Read would start at the end of what was just written.
      xds.Write(mstream, obj, isBinary);
      mstream.Seek (0, SeekOrigin.Begin);
      newObj = xds.Read(mstream, objType, isBinary);
    }
    return newObj;
  }

  /// <summary>
  /// for testing: test memory stream support write/read cycle integrity (using binary mode)
  /// </summary>
  /// <returns>restored object, if there are no problem!</returns>
  /// <param name="obj">original object to be serialized</param>
  /// <param name="objType">object's type</param>
  static public Object WriteReadTest(Object obj, Type objType) {
    return WriteReadTest(obj, objType, true);
  }


}

}
