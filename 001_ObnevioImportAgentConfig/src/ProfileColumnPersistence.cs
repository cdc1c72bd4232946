using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Obnevio.ImportAgent.Library;
using Microsoft.Win32;

namespace Obnevio.ImportAgent.Config
{
    /// <summary>
    /// This class encapsulates the saving and loading of Profile ColumnHeaders from/to the registry
    /// </summary>
    public class ProfileColumnPersistence
    {
        // Registry key to store this information under
        public const string strColumnsKey = @"Software\Obnevio\Import Agent\Columns";
        
        // Name of columns to use inside key
        private const string COLUMNS = "Columns";

        // Magic number used for SendMessage
        private const int LVM_COLUMNORDERARRAY = 0x1000 + 59;
        /// <summary>
        /// Sends a message with parameters to the given hWnd, returned an integer from the operation
        /// </summary>
        /// <param name="hWnd">Handle to point at</param>
        /// <param name="msg">Message to perform and return from</param>
        /// <param name="wParam">Various parameters</param>
        /// <param name="lParam">Data to accompany this message, holds result</param>
        /// <returns>Result of the message</returns>
        [DllImport("User32.dll")]
        static extern int SendMessage(IntPtr hWnd, int msg, int wParam, [MarshalAs( UnmanagedType.LPArray, SizeParamIndex=2)]int[] lParam);

        /// <summary>
        /// Writes a new column state to the column data in the registry. Saves the columns from the listview
        /// and any options set
        /// </summary>
        /// <param name="lv">ListView display the column headers</param>
        public static void SaveColumns(ListView lv)
        {
            // The array length must equal the column count, because SendMessage marshals exactly
            // wParam entries.
            int[] columnOrder=new int[lv.Columns.Count];

            // If the order query fails, the empty string is still saved, so the next LoadColumns
            // returns no columns.
            string storage="";
            // This fills columnOrder with the display order after the user drags columns.
            // lv.Columns itself keeps insertion order, so it cannot be used for this.
            if(SendMessage(lv.Handle,LVM_COLUMNORDERARRAY,(int) lv.Columns.Count,columnOrder)!=0)
            {
                foreach(int i in columnOrder)
                {
                    // Every column in lv must be a ProfileColumnHeader, or this cast throws.
                    ProfileColumnHeader ch=(ProfileColumnHeader) lv.Columns[i];
                    // Format is "type,width;" per column; for example Name at 100 then Server at
                    // 120 becomes "1,100;6,120;".
                    storage+=string.Format("{0},{1};",(int) ch.ColType,ch.Width);
                }
            }
            else
            {
                // Without the order message (Mono) the columns' own display order is used.
                foreach(ProfileColumnHeader ch in lv.Columns.Cast<ProfileColumnHeader>().OrderBy(c => c.DisplayIndex))
                {
                    storage+=string.Format("{0},{1};",(int) ch.ColType,ch.Width);
                }
            }

            // Writing under LocalMachine needs write access to that hive; CreateSubKey opens the
            // key if it already exists.
            using(RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(strColumnsKey))
            {
                key.SetValue(COLUMNS, storage);
            }
        }

        /// <summary>
        /// Writes a new column state to the column data in the registry. Saves the columns from the collection
        /// in the order the are in and any options set
        /// </summary>
        /// <param name="columns">Collection of ColumnHeaders to save, in the order wanted</param>
        public static void SaveColumns(ICollection columns)
        {
            string storage="";
            // The foreach cast throws if any item in columns is not a ProfileColumnHeader.
            foreach(ProfileColumnHeader ch in columns)
            {
                storage+=string.Format("{0},{1};",(int) ch.ColType,ch.Width);
            }

            using(RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(strColumnsKey))
            {
                key.SetValue(COLUMNS, storage);
            }
        }

        /// <summary>
        /// Loads the columns states from the registry and returns an ArrayList of saved ProfileColumnHeaders
        /// </summary>
        /// <returns>ArrayList of ProfileColumnHeaders loded in the order stored</returns>
        public static ArrayList LoadColumns()
        {
            // An empty list is returned when the key does not exist or holds no entries.
            ArrayList columns=new ArrayList();
 
            using(RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strColumnsKey,false))
            {
                if(key == null)
                    return columns;

                // The literal here must match COLUMNS, the value name used when saving.
                string storage = (string) key.GetValue("Columns", "");

                int i;
                // Only text ended by ';' is parsed, so a trailing fragment with no ';' is ignored.
                while((i=storage.IndexOf(";"))>=0)
                {
                    string values=storage.Substring(0,i);
                    storage=storage.Remove(0,i+1);

                    int j=values.IndexOf(",");
                    ProfileColumnHeader.ProfileColumnType coltype=ProfileColumnHeader.ProfileColumnType.Unknown;
                    // -1 means no width was stored, so the constructor default is kept.
                    int width=-1;

                    if(j>=0)
                    {
                        // An entry like ",120" has no type, leaves coltype Unknown and is dropped
                        // below.
                        if(j>0)
                        {
                            // int.Parse throws FormatException on non-numeric text, and that stops
                            // the whole load.
                            coltype=(ProfileColumnHeader.ProfileColumnType) int.Parse(values.Substring(0,j));
                        }

                        if(values.Length-(j+1)>0)
                        {
                            width=int.Parse(values.Substring(j+1,values.Length-(j+1)));
                        }
                    }
                    else
                    {
                        // An entry with no comma, such as "3;", restores a type with its default
                        // width.
                        coltype=(ProfileColumnHeader.ProfileColumnType) int.Parse(values);
                    }

                    // Unknown entries are skipped. An undefined number becomes Unknown in the
                    // constructor but is still added.
                    if(coltype != ProfileColumnHeader.ProfileColumnType.Unknown)
                    {
                        ProfileColumnHeader pch=new ProfileColumnHeader(coltype);
                
                        if(width != -1)
                            pch.Width=width;

                        columns.Add(pch);
                    }
                }
            }

            return columns;
        }
    }
}
