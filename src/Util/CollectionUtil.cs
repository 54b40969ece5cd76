using System;
using System.Collections;

namespace Util {

  /// <summary>
  /// the methods of this class can be used to process collections of objects, sorting
  /// items out in various ways, etc.
  /// </summary>
  public class CollectionUtil {
    /// <summary>
    /// Removes later copies of each item in place, keeping the first as found by IndexOf (Equals);
    /// a null list is ignored.
    /// </summary>
    public static void filterOutDuplicates(System.Collections.ArrayList list) {
      if(list != null) {
        for(int i=0; i<list.Count-1; i++) {
          object o1 = list[i];
          for(int j=list.IndexOf(o1, i+1); j > 0; j = (j == list.Count)? - 1 : list.IndexOf(o1, j))
            list.RemoveAt(j);
        }
      }
    }
    
  } // end CollectionUtil
}
