using System;
using System.Collections.Generic;
using Telrarel.RDAM;

namespace Telrarel.RDAM 
{
/// <summary>
/// The class for storing elements of the spectrogram (A internal list)
/// </summary>
public class RDAM_SpecElem {
  /// <summary>
  /// The internal mass / intensity data bag for (m/z, signal-intensity)
  /// </summary>
  public float Mz { get; set; }
  /// <summary>
  /// Stored as float, so m/z values lose precision beyond about seven significant digits.
  /// </summary>
  public float SigInt { get; set; }

  /// <summary>
  /// Chained data list for MSE class - adjacent previous/next elements
  /// </summary>
  public RDAM_SpecElem prev;
  public RDAM_SpecElem next;

  /// <summary>
  /// Simple constructor
  /// </summary>
  /// <param name="mz">mass (or m/z) value of the element to be constructed</param>
  /// <param name="sigInt">Signal intensity of the element to be constructed</param>
  public RDAM_SpecElem(double mz, double sigInt) {
    // Narrowed to float; equivalence is tested against this stored value, not the double passed
    // in.
    this.Mz = (float)mz; this.SigInt = (float)sigInt;
  }
}

/// <summary>
/// The RDAM implementation of the Spec,
/// And, I assume that the MzResolution will be smaller order than m/z = 1 (1kDa) ... so that 
/// we set the value as the hash function of the object
/// </summary>
public class RDAM_Spectrogram {

  /// <summary>
  /// Buckets 0-199 cover m/z 0-1000 in steps of 5, buckets 200-219 cover 1000-3000 in steps of 100,
  /// and anything higher goes to 219.
  /// </summary>
  const int hashEntNum1 = 200; const int hashValWidth1 = 5;
  const int hashEntNum2 = 20; const int hashValWidth2 = 100;
  const int hashEntNum = hashEntNum1 + hashEntNum2;
  
  /// <summary>
  /// Vay basic, but fast linear search can be used. (assuming number of spectrums would be not too high, actually
  /// in most cases ... some cases could get to the number of 10K).
  /// </summary>
  /// <param name="mzResolution">width of the 'unified' mass to represent the spectogram.</param>
  public RDAM_Spectrogram(double mzResolution) {
    // Two masses within this distance are merged into a single element.
    MzResolution = mzResolution;
  }
  /// <summary>
  /// Construct with the default value (0.0001) ... (it seems too sensitive, but 
  /// this is tested and can go)
  /// </summary>
  public RDAM_Spectrogram() : this(0.0001) {}

  /// <summary>
  /// To create a new (deep) copy with the amical source.
  /// </summary>
  /// <param name="src">The 'amical' source to be copied</param>
  public RDAM_Spectrogram(RDAM_Spectrogram src) {
    // Copying goes through Set, so elements are merged again under the source's resolution.
    MzResolution = src.MzResolution;
    // deep copy
    foreach (RDAM_SpecElem se in src.GetAll()) {
      // Set receives the float values, so the copy matches the source's stored precision.
      Set(se.Mz, se.SigInt);
    }
  }

  /// <summary>
  /// Width of the m/z range in which signals are treated as the same mass
  /// </summary>
  public double MzResolution { get; private set; }

  /// <summary>
  /// Internal chained list to hold the whole contents
  /// </summary>
  private RDAM_SpecElem top;

  
  /// <summary>
  /// Just to know how many data should be there?
  /// </summary>
  public int Count { get; private set; }

  /// <summary>
  /// Internal lookup dictionary of 220 entries, in which 
  /// the meanings are:
  /// hash[] = 0  - 199  ... mz = 0 ... 1000 unit of the 5
  ///      200 - 219 ... mz = 1000 ... 3000 unit of the 100 (total 2K)    (second priority)
  ///      219       ... mz >3000 abberant (third priority)
  /// </summary>
  private RDAM_SpecElem[] hash = new RDAM_SpecElem[220];
  
  /// <summary>
  /// THe first hash set to point the simple pair of mz, sigInt
  /// </summary>
  /// <returns>An enumeration result of the spectrogram</returns>
  public IEnumerable<RDAM_SpecElem> GetAll() {
    RDAM_SpecElem curr = top;
    while (curr != null) {
      yield return curr;
      curr = curr.next;
    }
  }

  /// <summary>
  /// Register the signal value into spectrogram, using given two inforamtion
  /// m/z, and signal intensity
  /// </summary>
  /// <param name="mz">mass/charge value to be registereed</param>
  /// <param name="sigInt">signal / intensity value to be registered double</param>
  public void Set(double mz, double sigInt) {
    int hashN = getHash(mz);
    if (DEBUG) Console.WriteLine("Called Set: hashN={0}", hashN);      
    // Steps down to the nearest filled bucket at or below this one; each bucket holds the smallest
    // m/z element in its range, which gives the list a start point below the target.
    while(hashN > 0 && hash[hashN] == null) {
      hashN--;
    }
    if (hash[hashN] != null) {
      find_or_add_SpecElem(hash[hashN], mz, sigInt);
    } else {
      // Reached only when every bucket down to 0 is empty, so the search starts at top, which may
      // be null for an empty spectrogram.
      find_or_add_SpecElem(top, mz, sigInt);
    }
  }

  /// <summary>
  /// Internal service function to find the appropriate position to store given mz, sigInt value.
  /// </summary>
  /// <param name="start">Starting position to be given by the hash dictionary</param>
  /// <param name="mz">mass value to be registered</param>
  /// <param name="sigInt">signal intensity value to be registered</param>
  void find_or_add_SpecElem(RDAM_SpecElem start, double mz, double sigInt) {
    if (DEBUG) Console.WriteLine("Called find_or_add_SpecElem");
    // The result is either an equivalent element or the largest element below mz, or null when mz
    // falls below everything.
    RDAM_SpecElem se = findMz(start, mz);
    if (se != null && mzEquiv(se, mz)) {
      // to be eq .. just update the value: store the bigger signal int!
      check_replace_specEnt(se, mz, sigInt);
    } else {
      add_Spec_chain(se, mz, sigInt);
    }
  }

  /// <summary>
  /// internal service function to replace / modify the signal bag value with given sigInt value
  /// </summary>
  /// <param name="se">signal spectrogram element (bag)</param>
  /// <param name="mz">mass value to be merged</param>
  /// <param name="sigInt">signal intensity value</param>
  void check_replace_specEnt(RDAM_SpecElem se, double mz, double sigInt) {
    // to be eq .. just update the value: store the bigger signal int!
    if (DEBUG) Console.WriteLine("called check_replace_specEnt");
    // Skips merging when the total intensity is zero or negative, which would otherwise divide by
    // zero.
    if (se.SigInt + sigInt <= 0) return ;
    // Merging keeps the larger intensity and moves m/z to the intensity-weighted mean; e.g. 100.0
    // at 10 plus 100.0001 at 30 gives 100.000075 at 30.
    if (se.SigInt < sigInt) {
      if (DEBUG) Console.WriteLine("sigint replaced");
      se.Mz = (float)((se.Mz * se.SigInt + mz * sigInt) / (se.SigInt + sigInt));  
      se.SigInt = (float)sigInt;
    }
  }

  /// <summary>
  /// internal service to add into the chained list of mz, sigInt value
  /// </summary>
  /// <param name="prev">neighbor spectrogram element</param>
  /// <param name="mz">mass value of the mass/charge</param>
  /// <param name="sigInt">signal intensity data</param>
  void add_Spec_chain(RDAM_SpecElem prev, double mz, double sigInt) {
    RDAM_SpecElem se;
    RDAM_SpecElem nexte;
    if (DEBUG) Console.WriteLine("called add_Spec_chain: prev={0}", prev);
    se = new RDAM_SpecElem(mz, sigInt);
    // Count grows only on insert; merges never change it.
    Count++;
    // Links after prev, keeping the list in ascending m/z order.
    if (prev != null) {
      nexte = prev.next;
      prev.next = se;
      se.prev = prev;
      se.next = nexte;
      if (nexte != null) nexte.prev = se;

    } else if (top != null) {
      if (DEBUG) Console.WriteLine("top repl from {0} to {1}", top, se);
      nexte = top;
      se.next = nexte;
      nexte.prev = se;
      top = se;
    }

    // This also sets top for the first element of an empty list.
    if (top == null || top.Mz > se.Mz) {
      if (DEBUG) Console.WriteLine("top repl to add : {0}", se);
      top = se;
    }

    int n = getHash(se);
    if (DEBUG) Console.WriteLine("add_Spec_chain, hashN={0} {1} top={2} add={3}", n, hash[n], top, se);
    // Each bucket keeps its smallest m/z element, which is the entry point Set relies on.
    if (hash[n] == null) {
      hash[n] = se;
    } else if (hash[n].Mz > se.Mz) {
      hash[n] = se;
    }
  }

  /// <summary>
  /// Find the mass spectrogram element that maches  the specified mass / and reg closest to the element (if not found)
  /// </summary>
  /// <param name="start">internal dictionary item - the starting pointer</param>
  /// <param name="mz">internal mass signal to be given as the search val</param>
  /// <returns>the found element: either the matching element or the closest smaller one</returns>
  RDAM_SpecElem findMz(RDAM_SpecElem start, double mz) {
    if (DEBUG) Console.WriteLine("called findMz, start={0}", start);
    if (start == null) return null;
    // Steps back one element because an equivalent element can sit just below the bucket's
    // minimum, in the bucket before.
    if (start.Mz > mz && start.prev != null) start = start.prev;
    RDAM_SpecElem se_prev = null;
    for (RDAM_SpecElem se = start; se != null; se = se.next) {
      if (mzEquiv(se, mz)) return se;
      // The list is sorted, so the scan can stop at the first larger m/z.
      if (se.Mz > mz) return se_prev;
      se_prev = se;
    }
    return se_prev;
  }

  /// <summary>
  /// Threshold for determining the mass/charge equivalency 
  /// </summary>
  /// <param name="rse">The target RDAM_SpecElem element to be checked for m/z equivalence</param>
  /// <param name="mz">mass value to be checked</param>
  bool mzEquiv(RDAM_SpecElem rse, double mz) {
    // The bound is inclusive, so a difference exactly equal to MzResolution counts as the same
    // mass.
    if (Math.Abs(rse.Mz - mz) > MzResolution) {
      return false;
    } else {
      return true;
    };
  }

  /// <summary>
  /// internal serivce to give the hash key in hash dictionary: 0-999 by 5, 1000-2999 by 100, and >=3000 
  /// </summary>
  /// <param name="mZ"></param>
  int getHash(double mZ) {
    // NaN passes this test and falls through to the last branch.
    if (mZ < 0) {
      throw new ArgumentException("negative mz value");
    }

    // The boundary is 5*200+100*20 = 3000; e.g. 1250 goes to (1250-1000)/100 + 200 = 202, and 12.7
    // goes to 2.
    if (mZ >= hashValWidth1 * hashEntNum1 + hashValWidth2 * hashEntNum2) {
      return 219;
    } else if (mZ >= hashValWidth1 * hashEntNum1) {
      return (int)(Math.Floor((mZ - hashValWidth1 * hashEntNum1) / hashValWidth2) + hashEntNum1);
    } else {
      return (int)(Math.Floor(mZ / hashValWidth1));
    }
  }

  /// <summary>
  /// internal serivice for getting the hash value in hash dictionary: 0-999 by 5, 1000-2999 by 100, and >=3000 
  /// </summary>
  /// <param name="se"></param>
  int getHash(RDAM_SpecElem se) {
    return getHash((double)se.Mz);
  }

  /// <summary>
  /// Static, so switching it on logs for every spectrogram instance.
  /// </summary>
  public static bool DEBUG = false;

  /// <summary>
  /// Dump for debug.
  /// </summary>
  public void Dump() {
    Console.WriteLine("RDAM_Spectrogram Count={0}", Count);
    foreach (RDAM_SpecElem se in this.GetAll()) {
      Console.WriteLine("m/z={0:F2} sigInt={1:E1}", se.Mz, se.SigInt);
    }
  }

  public void DumpInternal() {
    Console.WriteLine("RDAM_Spectrogram Count={0}", Count);
    for(int i=0; i<hashEntNum; i++) {
      int num = 0;
      // Walks from each bucket head to the end of the list, so this counts elements from that
      // bucket onward, not elements inside the bucket; an empty bucket shows 0.
      for (RDAM_SpecElem rse = hash[i]; rse != null; rse = rse.next) {
        num++;
      }
      Console.WriteLine("hash[{0}] numEnt={1}", i, num);
      
    }
  }

}

}
