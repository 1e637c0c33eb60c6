using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;
using System.Collections.Generic;

namespace QmtoString_library
{
    public static class Qm2String//CPP-DLL-Call-C#-DLL
    {          
        /// <summary>
        /// The strings go to the native entry point "main" as character arrays.
        /// </summary>
        [DllImport("C++_lconvert_library.dll", EntryPoint = "main", CallingConvention = CallingConvention.Cdecl)]
        private static extern int call(char[] a,char[] b);
        
        //see QM2TS.cpp
        //INQmFileName  means input .qm (made from QT)
        //OUTTsFileName means the file you want to save the data of translation
        public static void QM2TS(string INQmFileName,string OUTTsFileName)//CPP-DLL-Call-C#-DLL
        {
            try
            {   
                try{
                if (File.Exists(INQmFileName) == false)
                        throw new FileNotFoundException();
                    call((INQmFileName+"\0").ToCharArray(),(OUTTsFileName+"\0").ToCharArray());
                }
                catch (FileNotFoundException)
                {
                    // A missing input file only shows a message, and Init still goes on to read
                    // and delete the output path.
                    MessageBox.Show("找不到"+INQmFileName);
                }

            }
            finally{ }
        }
        
        private static Dictionary<string, string> Source_Trans = new Dictionary<string, string> { };//It's for give the translation string browsing by giving source string.
        //Source:The string for making .ts file.
        //Trans:The translation string.
        //eg. Source:String Trans:字符串
        
        private static void Get_Source_Trans(string FileName)
        {//make Dictionary <Source,Trans>
            try{
            //read data from .xml
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments =true;
            settings.IgnoreWhitespace =true;
            settings.ValidationType =ValidationType.None;
            settings.DtdProcessing =DtdProcessing.Parse;
            // With no resolver, a DTD can still be parsed but no external resource is fetched.
            settings.XmlResolver = null;

            // The table is cleared first, so each Init replaces the previous lookup rather than
            // adding to it.
            Source_Trans.Clear();
            //Read from .xml
            using(XmlReader XmlReader=XmlReader.Create(FileName,settings)){
                //Read all nodes
                String Source="",Translation="";
                while(XmlReader.Read())   //Read all nodes per loop and return nodes type.
                 {
                     switch (XmlReader.NodeType)
                     {
                         //The current node.如果是元素类型
                         case System.Xml.XmlNodeType.Element:
                                          //Store data to a dictionary.
                                          if(XmlReader.Name=="source") 
                                                Source=XmlReader.ReadString();

                                           // ReadString gives the text with &amp; and the like
                                           // resolved and stops on the element's end tag, so the
                                           // translation that follows is handled when the loop
                                           // reaches it.
                                           if(XmlReader.Name=="translation"){
                                              Translation=XmlReader.ReadString();
                                               if(Source_Trans.ContainsKey(Source)==false){
                                                   Source_Trans.Add(Source,Translation);                                           
                                               }
                                               else//combine the same source
                                               {
                                                   // A repeated source text keeps one entry whose
                                                   // translations are joined with no separator, so "A"
                                                   // and then "B" becomes "AB". Remove then Add
                                                   // replaces the stored value.
                                                   Translation=Source_Trans[Source]+Translation;//combine primitive translation with new translation.
                                                   Source_Trans.Remove(Source);
                                                   Source_Trans.Add(Source,Translation);
                                               
                                               }
                                           }
                                          break;
                     }               
                 }
             }
            }
            catch (Exception ee)
            {
                // Any read or parse error is only shown to the user. The table stays with whatever
                // was added before the failure.
                MessageBox.Show(ee.Message);
            }
        }

        //read data from .ts
        public static void Init(string QmFileName)
        {   //run this first
            //first use QM2TS.cpp convert .qm to .ts anywhere you like.
            string TsFileName = System.IO.Path.GetTempPath();
            // Every call writes the same fixed file in the temp folder and deletes it afterwards.
            TsFileName += "TEMP.xxx";
            QM2TS(QmFileName, TsFileName);

            Get_Source_Trans(TsFileName);
            File.Delete(TsFileName);
        }

        /// <summary>
        /// An unknown source gives a fixed text, never null. A null source throws from ContainsKey.
        /// </summary>
        public static string FindTrans(string Source)
        {   
            //recv String, send String
            if (Source_Trans.ContainsKey(Source))
                return Source_Trans[Source];
            else
                return "no match translation";        
        }
    }
}
