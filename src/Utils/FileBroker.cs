using System;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;

namespace NorsaVia.Utils
{
    /// <summary>
    /// Provides static methods to access and manage files used by this NorsaVia application.
    /// </summary>
    public static class FileBroker
    {
        /// <summary>
        /// Represents an open file and its underlying XML document.
        /// </summary>
        /// <seealso cref="FileBroker.RequestFile"/>
        /// <seealso cref="FileBroker">FileBroker class</seealso>
        /// <seealso cref="FileBroker.PeekFile"/>
        /// <seealso cref="Request.File"/>
        /// <seealso cref="Request.ReleaseFile">ReleaseFile method</seealso>
        public class Request
        {
            /// <summary>
            /// Also the key under which this request sits in FileBroker.Requests. ReleaseFile uses
            /// null here to mark an already released request.
            /// </summary>
            internal string FileName;
            /// <summary>
            /// Held open for the life of the request, so the ReadWrite access and FileShare.Read
            /// keep other writers out until ReleaseFile.
            /// </summary>
            internal Stream FileStream;
            /// <summary>
            /// The underlying XML document.
            /// </summary>
            /// <seealso cref="FileBroker">FileBroker class</seealso>
            public XElement File;
            /// <summary>
            /// Creates a new <see cref="Request"/> instance representing the specified file and opens it for reading and writing, allowing others only to read it.
            /// </summary>
            /// <param name="FileName">The file to which to create a new instance.</param>
            /// <seealso cref="FileBroker.RequestFile"/>
            /// <seealso cref="FileBroker">FileBroker class</seealso>
            /// <seealso cref="FileBroker.Request">Request class</seealso>
            public Request(string FileName)
            {
                 
                this.FileName = FileName;
                // FileMode.Open requires the file to exist. Opening for writing with
                // FileShare.Read fails while another handle on the file already has write access,
                // which RequestFile turns into null for one specific HRESULT.
                FileStream = System.IO.File.Open(FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
                // The XML is parsed from the locked stream itself, so the document matches what
                // was locked. SetLineInfo keeps line positions on the elements. A file that does not
                // parse is closed before the exception reaches RequestFile's caller.
                try
                {
                    File = XElement.Load(FileStream, LoadOptions.SetLineInfo);
                }
                catch
                {
                    FileStream.Dispose();
                    throw;
                }
            }
            /// <summary>
            /// Writes the document back through the request's own stream, so its holders go on
            /// editing the document that the next Save writes.
            /// </summary>
            public void Save()
            {
                FileStream.SetLength(0);
                File.Save(FileStream);
            }
            /// <summary>
            /// Releases the file and sets its underlying XML document and stream to null. Calling this method more than once has no further effect.
            /// </summary>
            /// <seealso cref="Request">Request class</seealso>
            /// <seealso cref="Request.File"/>
            /// <seealso cref="FileBroker">FileBroker class</seealso>
            public void ReleaseFile()
            {
                 
                // FileName is cleared last, so a second call does nothing and never removes
                // another request that was later registered under the same name.
                if (FileName != null)
                {
                    FileStream.Close();
                    FileStream.Dispose();
                    FileStream = null;
                    File = null;
                    // Removing the entry lets RequestFile open this file again and makes PeekFile
                    // read from disk instead of this document.
                    FileBroker.Requests.Remove(FileName);
                    FileName = null;
                }
            }
        }
        /// <summary>
        /// Creates a new <see cref="Request"/> instance for the specified file, opening it for reading and writing.
        /// </summary>
        /// <param name="FileName">The file to which to create a new instance.</param>
        /// <returns>Returns a new instance of a <see cref="Request"/> to the specified file. If there already is a request active for the specified file, or the file is in use by another process, then returns null.</returns>
        /// <remarks><para>Call <see cref="Request.ReleaseFile"/> when the file is no longer needed.</para></remarks>
        public static Request RequestFile(string FileName)
        {
            // Only one request per file name at a time. The key is the string as given, so two
            // different spellings of one path are treated as different files.
            if (Requests.ContainsKey(FileName))
                return null;

            // The request is registered only after the constructor succeeds, so a failed open or
            // parse leaves no entry behind.
            try
            {
                Request ret = new Request(FileName);
                Requests.Add(FileName, ret);
                return ret;
            }
            catch (IOException IOExp)
            {
                // Only an IOException with this exact HRESULT becomes null. Every other
                // IOException, and any parse exception from the constructor, reaches the caller.
                if (Marshal.GetHRForException(IOExp) == -2147024864)
                    return null;
                throw IOExp;
            }
        }
        /// <summary>
        /// Maps file names to their active requests. Entries are added by RequestFile and removed
        /// by Request.ReleaseFile.
        /// </summary>
        static Dictionary<string, Request> Requests = new Dictionary<string, Request>();
        /// <summary>
        /// Reads the XML document of the specified file without locking it.
        /// </summary>
        /// <param name="FileName">The file to read.</param>
        /// <returns>Returns the XML document of the active request for the specified file if there is one; otherwise, the document read from the file.</returns>
        public static XElement PeekFile(string FileName)
        {
            // An active request returns its in-memory document, which is the same object the
            // requester holds, not a fresh read.
            if (Requests.TryGetValue(FileName, out Request ret))
                return ret.File;
            // FileShare.ReadWrite lets this read succeed while a request holds the file open for
            // writing.
            using (Stream fs = System.IO.File.Open(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return XElement.Load(fs, LoadOptions.SetLineInfo);
        }
        /// <summary>
        /// Validates the specified file against the application's built-in schema.
        /// </summary>
        /// <param name="FileName">The NorsaVia file to validate.</param>
        /// <returns>Returns <b>0</b> if the file is valid according to the schema; otherwise, returns the number of validation errors and warnings. If the file cannot be opened for reading then returns <b>-2</b>, if the file is not an XML doc then returns <b>-1</b>.</returns>
        /// <seealso cref="Request.File"/>
        /// <seealso cref="FileBroker">FileBroker class</seealso>
        /// <seealso cref="FileBroker.PeekFile"/>
        /// <seealso cref="FileBroker.ValidateProjectFile"/>
        /// <seealso cref="Request">Request class</seealso>
        public static int Validate(string FileName)
        {
            Stream ms;
            try
            {
                ms = System.IO.File.Open(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch
            {
                // Any failure to open, including a missing file or a denied access, is reported as
                // -2.
                return -2;
            }
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, the document does not fetch external DTDs or entities during
            // loading.
            xmldoc.XmlResolver = null;
            try
            {
                xmldoc.Load(ms);
            }
            catch
            {
                xmldoc = null;
                return -1;
            }
            finally
            {
                // Runs on both paths, so the file is closed before validation or the -1 return.
                ms.Dispose();
                ms = null;
            }
            // Problems while reading the schema itself are ignored by the empty handler and do not
            // add to the count.
            using (Stream Schema = Application.GetResourceStream(new Uri("/Resources/Schema.xsd", UriKind.Relative)).Stream)
                xmldoc.Schemas.Add(XmlSchema.Read(Schema,
                        new ValidationEventHandler((object o, ValidationEventArgs e) => {; })));
            // The counter is a static shared by both validate methods, so it is reset before each
            // run. Validate calls the callback once per error or warning, so 3 errors and 1
            // warning return 4.
            ValidationErrors = 0;
            xmldoc.Validate(new ValidationEventHandler(ValidationCallBack));
            xmldoc = null;
            return ValidationErrors;
        }
        /// <summary>
        /// Validates the specified file as a project-file against the application's built-in project-file schema.
        /// </summary>
        /// <param name="FileName">The NorsaVia project file to validate.</param>
        /// <returns>Returns <b>0</b> if the project-file is valid according to the schema; otherwise, returns the number of validation errors and warnings. If the file cannot be opened for reading then returns <b>-2</b>, if the file is not an XML doc then returns <b>-1</b>.</returns>
        /// <seealso cref="Request.File"/>
        /// <seealso cref="FileBroker">FileBroker class</seealso>
        /// <seealso cref="FileBroker.PeekFile"/>
        /// <seealso cref="FileBroker.Validate"/>
        /// <seealso cref="Request">Request class</seealso>
        public static int ValidateProjectFile(string FileName)
        {
            Stream ms;
            try
            {
                ms = System.IO.File.Open(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch
            {
                // Same codes as Validate: -2 if the file cannot be opened, -1 if it does not parse
                // as XML.
                return -2;
            }
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            try
            {
                xmldoc.Load(ms);
            }
            catch
            {
                xmldoc = null;
                return -1;
            }
            finally
            {
                ms.Dispose();
                ms = null;
            }
            // The only difference from Validate is the schema resource loaded here.
            using (Stream Schema = Application.GetResourceStream(new Uri("/Resources/ProjectFileSchema.xsd", UriKind.Relative)).Stream)
                xmldoc.Schemas.Add(XmlSchema.Read(Schema,
                        new ValidationEventHandler((object o, ValidationEventArgs e) => { ; })));
            ValidationErrors = 0;
            xmldoc.Validate(new ValidationEventHandler(ValidationCallBack));
            xmldoc = null;
            return ValidationErrors;
        }
        /// <summary>
        /// Set to 0 before each Validate or ValidateProjectFile run and read right after it.
        /// </summary>
        static int ValidationErrors;
        static void ValidationCallBack(object sender, ValidationEventArgs args) => ValidationErrors++;
    }
}
