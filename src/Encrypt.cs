/*
 * Reads its settings from the application configuration and scans one folder for files whose names
 * match any of a semicolon-separated list of regular expressions. Each matching text file is
 * written as a Base64 TripleDES-encrypted copy into a per-year subfolder of an output folder,
 * under a configured prefix. Before FileEncrypt turns the text into ciphertext, GetFileEncoding
 * picks how to read the file and RemoveDiacritics replaces its accented letters. Every run appends
 * a separator and one message per handled file to a daily log. On any exception the log is
 * reopened, the message is written, and the exception is rethrown.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace FileEncrypt
{
    class Encrypt
    {
        /// <summary>
        /// Holds the configured key string; Main fills its single field and passes it by reference
        /// to FileEncrypt, which only reads it.
        /// </summary>
        struct Hash
        {
            public string hash;
        }

        static void Main(string[] args)
        {
            // Assigning hash.hash below makes the struct definitely assigned before it is passed
            // by ref.
            Hash hash;
            var pathAEncriptar = ConfigurationManager.AppSettings["Galrator.PathAllowed"];
            var pathAEncriptado = ConfigurationManager.AppSettings["Galrator.PathFileEncrypted"];
            hash.hash = ConfigurationManager.AppSettings["Galrator.KeyFileEncrypt"];
            var nombrePrefijo = ConfigurationManager.AppSettings["Galrator.PrefixEncrypted"];
            var pathlog = ConfigurationManager.AppSettings["Galrator.PathLogs"];
            // Becomes true only when the log path comes from configuration, and only then is the
            // log folder created.
            var aperturaMultiple = false;
            //Comprobamos si la ruta de los logs ha sido especificada corectamente en el archivo de configuración
            if (String.IsNullOrEmpty(pathlog))
            {
                // Without a setting, logs go to a Logs folder relative to the current working
                // directory.
                pathlog = @"Logs" + Path.DirectorySeparatorChar;
            }
            else
            {
                pathlog = pathlog + Path.DirectorySeparatorChar;
                aperturaMultiple = true;
            }
            //Generamos el separador entre cada ejecución. Este se ve también reflejado en la exception por si lanza algún error
            var striche = "--------------------" + DateTime.Now.ToString() + "----------------------";
            //--------------------CreateLog--------------------
            TextWriter logwriter = null; //Variable para armar el Log
            try
            {
                // The log name holds today's short date with slashes replaced by underscores, so
                // each day gets its own file; this expression must stay identical wherever it is
                // built in this method.
                if (!File.Exists(pathlog + @"Registro_log_" + DateTime.Today.ToShortDateString().Replace(@"/", @"_") + ".txt"))
                {
                    //Creamos la carpeta si no existe
                    if (aperturaMultiple)
                    {
                        Directory.CreateDirectory(pathlog);
                    }
                    // A new log gets a header line first; an existing one is opened for appending
                    // so earlier runs are kept.
                    logwriter = new StreamWriter(pathlog + @"Registro_log_" + DateTime.Today.ToShortDateString().Replace(@"/", @"_") + ".txt");
                    logwriter.WriteLine("Registro de ejecuciones");
                }
                else
                {
                    logwriter = File.AppendText(pathlog + @"Registro_log_" + DateTime.Today.ToShortDateString().Replace(@"/", @"_") + ".txt");
                }
                // The separator carries the current date and time, marking where this run starts.
                logwriter.WriteLine(striche);
                //-----------------/CreateLog------------------

                var files = Directory.GetFiles(pathAEncriptar);

                // files holds full paths of the folder's top-level files; subfolders are not
                // searched.
                foreach (var item in files)
                {
                    // Patterns are tested against the bare file name, not the full path.
                    string filename = Path.GetFileName(item);
                    //Patrón de busqueda para filtrar los archivos a encriptar
                    var regularExpressionsNames = ConfigurationManager.AppSettings["Galrator.RegularExpressionsName"];
                    // An empty entry, for example from a trailing semicolon, becomes an empty
                    // pattern, which matches every name.
                    var listRegularExpressionsNames = regularExpressionsNames.Split(';');
                    foreach (var expression in listRegularExpressionsNames)
                    {
                        // Regex.Match is unanchored, so a pattern such as "rep" also matches
                        // "areport.txt"; each pattern that matches runs this block again for the
                        // same file.
                        if (Regex.Match(filename, expression).Success)
                        {
                            //En este punto, se comprobaba en el bloque anterior si eran los archivos correctos o no
                            var year = DateTime.Now.Year.ToString();
                            //Comprobamos si la carpeta existe, y si no es asi la creamos
                            if (!File.Exists(Path.Combine(pathAEncriptado, year)))
                            {
                                //Creamos la carpeta
                                Directory.CreateDirectory(Path.Combine(pathAEncriptado, year));
                            }
                            //Comprobamos si el archivo ya estaba encriptado
                            if (File.Exists(Path.Combine(pathAEncriptado, year, nombrePrefijo + filename)))
                            {
                                // The existence of the prefixed output name in this year's folder
                                // is the only test; the file is skipped and its earlier output is
                                // never overwritten.
                                logwriter.WriteLine("El archivo: " + filename + " ya se encuentra encriptado.");

                            }

                            else
                            {
                                // The test looks for ".txt" or ".TXT" anywhere in the full path,
                                // not only at its end; a mixed case such as ".Txt" does not pass.
                                if (item.Contains(".txt") || item.Contains(".TXT"))
                                {
                                    var encoding = GetFileEncoding(item);

                                    TextReader reader;

                                    // Only ISO-8859-1 is passed explicitly; any other result is
                                    // read with StreamReader's default UTF-8 and its own
                                    // byte-order-mark detection.
                                    if (encoding.HeaderName == "iso-8859-1")
                                    {
                                        reader = new StreamReader(item, Encoding.GetEncoding("iso-8859-1"));
                                    }
                                    else
                                    {
                                        reader = new StreamReader(item);//Archivo a encriptar
                                    }

                                    // The whole file is loaded into memory, and accents are
                                    // replaced before encryption, so the ciphertext holds the
                                    // plain letters.
                                    string texto = RemoveDiacritics(reader.ReadToEnd());
                                    var cryptFile = FileEncrypt(texto, ref hash);
                                    reader.Close();

                                    // The output keeps the source file name behind the prefix;
                                    // WriteLine adds a line break after the Base64 string.
                                    TextWriter txWriter = new StreamWriter(Path.Combine(pathAEncriptado, year, nombrePrefijo + filename));//Archivo encriptado
                                    txWriter.WriteLine(cryptFile);
                                    txWriter.Close();
                                    logwriter.WriteLine("El archivo: " + filename + " se encriptó con éxito.");
                                }
                                else
                                {
                                    logwriter.WriteLine("El archivo: " + filename + " no tiene la extensión correcta.");
                                }
                            }
                        }

                    }

                }
                // Closing flushes the buffered log lines to disk.
                logwriter.Close();
            }
            catch (Exception e)
            {
                // The handle is released first so the same file can be opened again below.
                if (logwriter != null) logwriter.Close(); //Cerramos el Log si quedó abierto
                //Creamos la carpeta si no existe
                if (aperturaMultiple)
                {
                    Directory.CreateDirectory(pathlog);
                }
                // The same naming rule as above makes errors land in that day's log.
                if (!File.Exists(pathlog + @"Registro_log_" + DateTime.Today.ToShortDateString().Replace(@"/", @"_") + ".txt"))
                {
                    logwriter = new StreamWriter(pathlog + @"Registro_log_" + DateTime.Today.ToShortDateString().Replace(@"/", @"_") + ".txt");
                    logwriter.WriteLine("Registro de ejecuciones");
                }
                else
                {
                    logwriter = File.AppendText(pathlog + @"Registro_log_" + DateTime.Today.ToShortDateString().Replace(@"/", @"_") + ".txt");
                }
                logwriter.WriteLine(striche);
                logwriter.WriteLine(e.Message);
                logwriter.Close();
                // A bare throw keeps the original stack trace, so the process still fails after
                // the message is logged.
                throw;
            }
        }

        /// <summary>
        /// The key is the 16-byte MD5 digest of the UTF-8 key string, which TripleDES accepts as a
        /// key; with the default PKCS7 padding, 10 bytes of text become one 16-byte block, which is
        /// 24 Base64 characters.
        /// </summary>
        private static string FileEncrypt (string text, ref Hash hash)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            var md5 = MD5.Create();
            var triple = TripleDES.Create();
            triple.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(hash.hash));
            // ECB with no IV means the same text and key always give the same output.
            triple.Mode = CipherMode.ECB;

            var crypto = triple.CreateEncryptor();
            var result = crypto.TransformFinalBlock(data, 0, data.Length);

            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Looks up each character in the first string and appends the character at the same index
        /// of the second; both strings are 34 long, so 'é' at index 3 becomes 'e' and 'Ñ' at index
        /// 31 becomes 'N'. Other characters pass through, so the length is preserved.
        /// </summary>
        internal static string RemoveDiacritics(string texto)
        {
            StringBuilder sb = new StringBuilder(texto.Length);
            int i;

            foreach (char c in texto)
            {
                i = "áàäéèëíìïóòöúùüñÁÀÄÉÈËÍÌÏÓÒÖÚÙÜÑçÇ".IndexOf(c);
                if (i > -1) sb.Append("aaaeeeiiiooouuunAAAEEEIIIOOOUUUNcC".Substring(i, 1));
                else sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the first non-null result in the order below and returns null only when every
        /// attempt fails.
        /// </summary>
        internal static Encoding GetFileEncoding(string filename)
        {
            // 1. Usar BOM, si lo hay para detectar el encoding utilizado
            var encoding = DetectFileEncoding(filename);
            if (encoding != null)
                return encoding;

            // 2. Intenta el codificar el archivo tratandolo como utf-8
            encoding = TryEncodingFile(filename, Encoding.UTF8);
            if (encoding != null)
                return encoding;

            // 3. Intenta el codificar el archivo tratandolo como ISO-8859-1 
            encoding = TryEncodingFile(filename, Encoding.GetEncoding("iso-8859-1"));
            if (encoding != null)
                return encoding;

            // 4. Intenta el codificar el archivo tratandolo como utf-7
            encoding = TryEncodingFile(filename, Encoding.UTF7);
            if (encoding != null)
                return encoding;

            // Encoding cannot load file, so return null
            return null;
        }

        internal static Encoding DetectFileEncoding(string filename)
        {
            var bytes = new byte[4];
            using (var file = new FileStream(
                filename, FileMode.Open, FileAccess.Read))
            {
                // Read may return fewer than four bytes; positions it does not fill stay zero, so
                // a short file matches no check.
                file.Read(bytes, 0, bytes.Length);
            }

            // Comprobación de que el archivo contiene el BOM
            if (bytes[0] == 0x2b && bytes[1] == 0x2f && bytes[2] == 0x76)
                return Encoding.UTF7; // utf-7
            // The checks run in order and the first match wins.
            if (bytes[0] == 0xef && bytes[1] == 0xbb && bytes[2] == 0xbf)
                return Encoding.UTF8; // Utf8
            if (bytes[0] == 0xff && bytes[1] == 0xfe)
                return Encoding.Unicode; // utf-16
            if (bytes[0] == 0xfe && bytes[1] == 0xff)
                return Encoding.BigEndianUnicode; // utf-16 big endian
            if (bytes[0] == 0 && bytes[1] == 0 && bytes[2] == 0xfe && bytes[3] == 0xff)
                return Encoding.UTF32; // utf-32

            return null; // El encoding no esta soportado
        }

        /// <summary>
        /// Builds a copy of the encoding that throws on any invalid byte and then reads every line;
        /// a decoding error or a failure to open the file yields null.
        /// </summary>
        internal static Encoding TryEncodingFile(String filename, Encoding encoding)
        {
            // strict check
            var strictEncoding = Encoding.GetEncoding(encoding.BodyName,
                new EncoderExceptionFallback(), new DecoderExceptionFallback());

            try
            {
                using (var reader = new StreamReader(
                    filename, strictEncoding, true))
                {
                    while (!reader.EndOfStream)
                    {
                        reader.ReadLine();
                    }

                    // Because byte-order-mark detection is on, CurrentEncoding can report the
                    // encoding found in a mark rather than the one requested.
                    return reader.CurrentEncoding;
                }
            }
            catch (Exception)
            {
                // no processing
            }

            return null;
        }
    }
}
