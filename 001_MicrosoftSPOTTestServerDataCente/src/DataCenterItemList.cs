/*
 * Loads the data centre names from PropertyService once, during construction, and keeps them as a
 * sorted array of DataCenterItem so that a name can be found by binary search. The array and the
 * URL are static, so constructing another DataCenterItemList replaces the list that every instance
 * sees.
 */
#region Using directives

using System;
using Microsoft.SPOT.Test.Server.DataCenterCoreLib.DataCenterPropertyService;

#endregion

namespace Microsoft.SPOT.Test.Server.DataCenterCoreLib
{    

    public class DataCenterItemList
    {

        private static DataCenterItem[] items;
        internal static string webServiceURL;
        public DataCenterItemList(string MSNDirectServerLibraryURL)
        {

            webServiceURL = MSNDirectServerLibraryURL;

            PropertyService service = new PropertyService();
            // A null URL keeps the proxy's built-in default address.
            if (webServiceURL != null)
            {
                service.Url = webServiceURL;
            }

            string[] items = service.GetDataCenterList();

            // The name is qualified with the class because the local array declared above hides
            // the static field of the same name.
            DataCenterItemList.items = new DataCenterItem[items.Length];
            for (int i = 0; i < items.Length; i++)
                DataCenterItemList.items[i] = new DataCenterItem(items[i]);

            // Sort for faster searching
            Array.Sort(DataCenterItemList.items);
        }
        

        /// <summary>
        /// Returns the shared array itself, not a copy, so reordering its elements would break the
        /// binary search in the indexer.
        /// </summary>
        public DataCenterItem[] Items
        {
            get { return items; }
        }


        public DataCenterItem this[string environment] 
        {
            get
            {
                // Binary search on the items (using the IComparable interface)
                int i = Array.BinarySearch(items, new DataCenterItem(environment));
                // When the name is absent, BinarySearch returns the bitwise complement of the
                // insertion point. With items A and C, looking up B gives ~1, which is -2, so null
                // is returned; an empty list gives -1 and also returns null.
                if (i < 0)
                    return null;                                // Not found                
                else
                    return items[i];                            // Found     
            }
        }

    }

    public class DataCenterItem : IComparable
    {
        private string environment;

        internal DataCenterItem(string env)
        {
            environment = env;
        }


        public string Environment
        {
            get { return environment; }
        }

        public override string ToString()
        {
            return environment;
        }

        public int CompareTo(object obj)
        {
            DataCenterItem comparisonItem = obj as DataCenterItem;
            // string.CompareTo drives both Array.Sort and BinarySearch, so the sort order and the
            // search agree; the comparison is culture-sensitive and treats names differing only in
            // case as unequal.
            return environment.CompareTo(comparisonItem.Environment);
        }
    }


}
