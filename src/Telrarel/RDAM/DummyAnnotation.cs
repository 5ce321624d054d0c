/*
 * Holds one serialized title that the constructor sets to a fixed text, so a serialize-and-restore
 * round trip can be checked by comparing the restored title against that text.
 */
using Telrarel.RDAM;
using System.Runtime.Serialization;

namespace Telrarel.RDAM {
  
  /// <summary>
  /// for conversion testing
  /// </summary>
  [DataContractAttribute]
  public class DummyAnnotation {
    const string dmytit = "Dummy annotation data";
    [DataMemberAttribute]
    public string DummyTitle;

    public DummyAnnotation() {
      DummyTitle = dmytit;
    }

    public bool Check() {
      // False whenever the restored title differs from the constant, including when it is null.
      return (DummyTitle == dmytit);
    }

    public void DUMP() {
      System.Console.WriteLine("DummyAnnotation: Title={0}, CheckOk={1}", DummyTitle, Check());
    }
  }

}
