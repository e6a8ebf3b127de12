/*
 * Installs or removes one scenery area entry in the Scenery.cfg file under the all-users
 * application data folder, chosen by command-line arguments. Main first checks that a license text
 * file in the current directory matches a fixed MD5 hex digest. LogoInfo then prints system info
 * and stores the Scenery.cfg folder in a static field, after which Main calls EditarEscenario.
 * Install finds the highest Layer and Area numbers, backs up the file, appends a new area one
 * above each (or reuses an entry with the same title), and saves area, title and layer in an
 * encrypted, hidden SceneryInstaller.ini. Uninstall decrypts that ini, rewrites Scenery.cfg
 * without the recorded area, renumbering later areas and higher layers down by one, and deletes
 * the ini.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security;
using System;

namespace SceneryInstaller
{
    /// <summary>
    /// All state lives in static fields shared by every method, so the scan in ObtenerLayerYArea
    /// and the path set by ObtenerOSyAsignarRutaDelScenery must both be in place before
    /// EditarEscenario uses them.
    /// </summary>
    class Program

        //Librerías de funciones extraídas directamente del *.dll | Windows 32 API

    { [DllImport("shell32.dll")]
      private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);


      //Constantes

      private const int CSIDL_COMMON_APPDATA = 0x0023;

      //Variables globales

      static StreamReader  sc; //Stream para el archivo Scenery.cfg
      /// <summary>
      /// Used two ways: appending to Scenery.cfg on install, and writing the rebuilt file into a
      /// MemoryStream on uninstall.
      /// </summary>
      static StreamWriter  scw; //Stream para escribir y editar el archivo Scenery.cfg
      /// <summary>
      /// Opened on SceneryInstaller.ini in the current directory, for writing on install and for
      /// reading on uninstall.
      /// </summary>
      static FileStream    scf; //Stream para el archivo SceneryInstaller.ini

      /// <summary>
      /// Receives each parsed Layer value; a failed parse sets it to 0, so that line never raises
      /// the maximum.
      /// </summary>
      static int           LayerTmp = 0; //Layer temporal
      /// <summary>
      /// Highest layer seen so far. It starts at 0 and is never reset, so a file with no Layer
      /// lines gives a new layer of 1.
      /// </summary>
      static int           Layer =    0; //Layer que se utilizará en los escenarios. Se guardará en Scenery.cfg
      static string        AreaTmp =  ""; //Área temporal        
      /// <summary>
      /// Keeps the original text of the largest area number, for example "042". The comparison that
      /// picks it is numeric, not textual.
      /// </summary>
      static string        Area =     ""; //Área que se utilizará en los escenarios. Se guardará en Scenery.cfg

      /// <summary>
      /// Always ends with a backslash, so file names are appended directly, as in RutaDelScenery +
      /// "Scenery.cfg".
      /// </summary>
      static string        RutaDelScenery = ""; //Dirección donde se encuentra el archivo Scenery.cfg


      /// <summary>
      /// File.SetAttributes replaces the whole attribute set rather than adding to it. Both flags
      /// true gives ReadOnly|Hidden, one flag alone gives only that attribute, and both false gives
      /// Normal.
      /// </summary>
      public static void SetFileAccess(string FileName, bool SetReadOnly, bool SetHidden)
        {
           if (SetReadOnly == true && SetHidden == false)
           { File.SetAttributes(FileName, FileAttributes.ReadOnly); }
           else if (SetHidden == true && SetReadOnly == false)
           { File.SetAttributes(FileName, FileAttributes.Hidden); }
           else if (SetReadOnly == true)
           {
               if (SetHidden == true)
               {
                   File.SetAttributes(FileName, FileAttributes.ReadOnly | FileAttributes.Hidden);
               }
           }
           else
           { File.SetAttributes(FileName, FileAttributes.Normal); }
        }

        private static string GetApplicationDataFolderPath() //Función que retorna la dirección a la carpeta común "Datos de programa"
        {
            // A capacity of 260 matches the Win32 MAX_PATH buffer size that SHGetSpecialFolderPath
            // writes into.
            StringBuilder lpszPath = new StringBuilder(260);
            // CSIDL_COMMON_APPDATA selects the all-users application data folder. With fCreate
            // false the folder is not created if it is missing, and the bool result is not
            // checked.
            SHGetSpecialFolderPath(IntPtr.Zero, lpszPath, CSIDL_COMMON_APPDATA, false); // Retorna la ruta de datos de programa
            
            return lpszPath.ToString();
        }

        /// <summary>
        /// Every supported branch builds the same path and differs only in the printed label.
        /// Versions map as 5.x with minor 1 or more (so 5.2 also counts as XP), 6.0, 6.1, and, on
        /// NT, 6.2 or later or major 10 and up. Anything else prints a message, waits for a key and
        /// calls Application.Exit, leaving RutaDelScenery unchanged.
        /// </summary>
        private static void ObtenerOSyAsignarRutaDelScenery()
        {
            OperatingSystem os = Environment.OSVersion;
            Version vs = os.Version;

            if (vs.Major.Equals(5) && vs.Minor >= 1)
            {
                Console.WriteLine(" - Operating System: Windows XP");
                RutaDelScenery = GetApplicationDataFolderPath()+@"\Microsoft\FSX\";
            }
            else if (vs.Major.Equals(6) && vs.Minor.Equals(0))
            {
                Console.WriteLine(" - Operating System: Windows Vista");
                RutaDelScenery = GetApplicationDataFolderPath() + @"\Microsoft\FSX\";
            }
            else if (vs.Major.Equals(6) && vs.Minor.Equals(1))
            {
                Console.WriteLine(" - Operating System: Windows 7");
                RutaDelScenery = GetApplicationDataFolderPath() + @"\Microsoft\FSX\";
            }
            else if (os.Platform.Equals(PlatformID.Win32NT) && ((vs.Major.Equals(6) && vs.Minor >= 2) || vs.Major >= 10)) //Windows 8 o posterior (6.2, 6.3 o 10)
            {
                Console.WriteLine(" - Operating System: Windows 8 or later");
                RutaDelScenery = GetApplicationDataFolderPath() + @"\Microsoft\FSX\";
            }
            else
            {
                Console.WriteLine(" -Operating System: Legacy Windows version. Not supported by this application.");
                Console.ReadKey();
                Application.Exit();
            } 
        }

        /// <summary>
        /// The parameter hides the static field of the same name. Results go into the static Layer
        /// and Area, which only ever grow, so calling this again can raise them but never lower
        /// them. Exceptions other than the two caught here pass on to the caller.
        /// </summary>
        private static void ObtenerLayerYArea(string RutaDelScenery)
        //Busca el layer y área más alto que haya en el archivo Scenery.cfg, y los almacena en las variables respectivas
        { 
            try
            {
                // Encoding.Default (the system ANSI code page) is used for every read and write of
                // Scenery.cfg, so the rewritten text keeps the same encoding.
                sc =  new StreamReader(RutaDelScenery + "Scenery.cfg", System.Text.Encoding.Default);
               

                while ( !sc.EndOfStream ) //Hasta llegar al final del archivo
                {
                    string linea = sc.ReadLine();

                    if (linea.StartsWith("Layer="))//Si la línea actual comienza con esta palabra
                    {
                        // "Layer=12" gives Substring(6) = "12", which parses to 12. This works for
                        // any number of digits.
                        Int32.TryParse(linea.Substring(6).Trim(), out LayerTmp);//Almacena los caracteres que se encuentran de la posición 6 hasta el final de la línea (en el caso de que sea un número mayor a dos cifras)
                            if ( LayerTmp > Layer ) { Layer = LayerTmp; }//Si el layer temporal hallado es mayor al anterior, éste se convierte en el layer definitivo. De lo contrario, permanece el layer establecido.
                    }
                    else if (linea.StartsWith("[Area."))//Si la línea actual inicia con la etiqueta "[Area."
                    {
                        // The length minus 7 drops the 6-character "[Area." prefix and the closing
                        // bracket. For "[Area.042]" (10 chars) that is Substring(6, 3) = "042".
                        // The line must end exactly with "]".
                        AreaTmp = ((linea.Substring(6, linea.Length - 7)).Trim()); //Almacena los caracteres que se encuentran de la posición 6 hasta la posición que quede justo antes del final del corchete de cierre
                        Int32 AreaTmpInt32 = 0, AreaInt32 = 0;
                        // For example, with Area "99" and a new header "100", 100 > 99, so Area
                        // becomes "100". A plain string comparison would have kept "99".
                        Int32.TryParse(AreaTmp, out AreaTmpInt32); Int32.TryParse(Area, out AreaInt32); //Compara los números de área, no el texto ("99" frente a "100")
                        if (AreaTmpInt32 > AreaInt32) //Si el área temporal hallada es mayor al anterior, ésta se convierte en el área definitiva. De lo contrario, permanece el área establecida.
                        {
                            Area = AreaTmp; 
                        }
                    }

                }//Fin del while

                sc.Close();//Cierra el archivo Scenery.cfg

            }//Fin del try
            catch (FileNotFoundException)
            { MessageBox.Show(@"Could not find the file ""Scenery.cfg"". You will need to add the area manually through the ""Scenery library"" menu in FSX",
                              @"File not found: ""Scenery.cfg""", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            catch (FileLoadException)
            { MessageBox.Show(@"There were problems loading the file ""Scenery.cfg"". You will need to add the area manually through the ""Scenery library"" menu in FSX.",
                              @"File not loaded: ""Scenery.cfg""", MessageBoxButtons.OK, MessageBoxIcon.Warning); }

        }


        /// <summary>
        /// InstalarDesinstalar is compared exactly with "install" and "uninstall". Main always
        /// passes it in lowercase. Any other value only runs the scan. NoIni true skips writing
        /// SceneryInstaller.ini.
        /// </summary>
        private static void EditarEscenario(string InstalarDesinstalar, string NombreDelEscenario, bool NoIni)
        {
            
            // Must come first: the new area and layer numbers are built from the maxima this call
            // leaves in Area and Layer.
            ObtenerLayerYArea(RutaDelScenery); //Función que obtiene el layer y área más alto existente e Scenery.cfg


        //Obtener directorio actual

        string DirectorioActual = Directory.GetCurrentDirectory().Trim();

            // The current directory, read just above, becomes the new area's Local= path, so where
            // the program is started from decides where the simulator looks for the scenery.
            if (InstalarDesinstalar.Equals("install"))
            {
                

                try //Captura de errores
                { 
                 
                  Int32 AreaTmpInt32 = 0;
                  // Turns the stored area text into a number, for example "042" into 42, before
                  // adding one.
                  Int32.TryParse( Area.Trim(), out AreaTmpInt32 ); // Guarda el numero del área en la variable AreaTmpInt32
                                
                  

              //Hacer backup de Scenery.cfg antes de instalar
                  Console.WriteLine(@"Making a backup file of ""Scenery.cfg"" before installing..." + '\n');

                  // The overwrite flag is true and the backup is named after the scenery title, so
                  // installing the same title again replaces the earlier backup.
                  File.Copy(RutaDelScenery + "Scenery.cfg", RutaDelScenery + "Scenery_CFG_before_installing_" + NombreDelEscenario + ".cfg", true);

                  Console.WriteLine(@"Backup file of ""Scenery.cfg"" created successfully." + '\n');



            //Abrir el archivo Scenery.cfg para leer
                  sc = new StreamReader(RutaDelScenery + "Scenery.cfg", System.Text.Encoding.Default);
                  // Removing "\r" and trimming makes each split element match a file line exactly.
                  // Trim also drops blank lines at the start and end of the file.
                  string scs = sc.ReadToEnd().Replace("\r", "").Trim();
                  // The ArrayList is used for Contains and IndexOf. Both match whole lines
                  // exactly, so a title line with extra spaces or different letter case counts as
                  // a different title.
                  ArrayList scsa = new ArrayList (scs.Split('\n'));
                  sc.Close();

                  
            //Escribir el nuevo escenario
                  String NumeroNuevoArea = (AreaTmpInt32 + 1).ToString();
                  // For example, with a highest area of 42 and a highest layer of 40, the new
                  // entry is [Area.43] with Layer=41.
                  String NumeroNuevoLayer = (Layer + 1).ToString();
                  

            //Escribe la información según la cantidad de áreas existentes
                  if (  !(scsa.Contains("Title="+ NombreDelEscenario.Trim()))  ) //Si no contiene el nombre del área, escribe directamente al final del documento.
                  {
                      // The true argument opens the file in append mode. AutoFlush sends each line
                      // straight to the file.
                      scw = new StreamWriter(RutaDelScenery + "Scenery.cfg", true, System.Text.Encoding.Default);
                      scw.AutoFlush = true;

                              // Writes a blank line first, so the new section is separated from
                              // whatever ended the file.
                              scw.Write(scw.NewLine);
                      // This block writes exactly six lines (header, Title, Local, Active,
                      // Required, Layer). The uninstall loop skips exactly six lines starting at
                      // the header, so the two must stay in step.
                      scw.WriteLine("[Area." + NumeroNuevoArea + "]");
                      scw.WriteLine("Title=" + NombreDelEscenario.Trim());
                      scw.WriteLine("Local=" + DirectorioActual.Trim());
                      scw.WriteLine("Active=TRUE");
                      scw.WriteLine("Required=FALSE");
                      scw.WriteLine("Layer=" + NumeroNuevoLayer);

                      scw.Close();
                  }
                  else//Si ya contiene un área con el mismo nombre, retorna los parámetros del documento involucrados en la instalación anterior
                  {
                         // The title is already present, so nothing is written. Instead the
                         // existing numbers are recovered for the ini. The [Area.N] header is
                         // expected on the line directly above Title=.
                         int LineaDelTitulo = scsa.IndexOf("Title=" + NombreDelEscenario.Trim());
                         string SearchForNumber = scsa[ LineaDelTitulo - 1 ].ToString();//Captura la línea del área del documento (No. de área, número instalador)
                         // Uses the same slice as the scan: "[Area.07]" gives "07".
                         NumeroNuevoArea = SearchForNumber.Substring(6, SearchForNumber.Trim().Length - 7).Trim();//Separa el número del área para guardar en el ini
                         int LineaDelLayer = LineaDelTitulo;
                         // Takes the first Layer= line at or after the title line as this area's
                         // layer.
                         while (!scsa[LineaDelLayer].ToString().StartsWith("Layer=")) { LineaDelLayer++; }//Busca la línea del layer del área
                         NumeroNuevoLayer = scsa[LineaDelLayer].ToString().Substring(6).Trim();//Separa el layer del área para guardar en el ini

                            
                   }

              //Fin del else



              //Se guarda el nombre del área instalada en el archivo SceneryInstaller.ini

                  if (!NoIni) //Si NoIni está desactivo
                  {
                      // OpenOrCreate followed by SetLength(0) truncates any earlier ini, so it
                      // only ever holds the latest install.
                      scf = new FileStream("SceneryInstaller.ini", System.IO.FileMode.OpenOrCreate, FileAccess.Write);
                      scf.SetLength(0); //Vacía el ini anterior, si existía

                      // The record format is "[Area.N]|Title|Layer", for example "[Area.43]|My
                      // Scenery|41". Uninstall splits on '|', so a title containing '|' would
                      // shift the fields.
                      string encrypttext = "[Area." + NumeroNuevoArea + "]" + "|" + NombreDelEscenario.Trim() + "|" + NumeroNuevoLayer;
                      // Uses the same fixed key string and useHashing=true as the DecryptString
                      // call on uninstall. Changing either makes existing ini files unreadable.
                      scf.Write(Encryption.EncryptString(encrypttext, "ENCRYPTION_KEY_PLACEHOLDER", true), 0, Encryption.EncryptString(encrypttext, "ENCRYPTION_KEY_PLACEHOLDER", true).Length);
                      scf.Flush();

                      scf.Close();

                      encrypttext = "";

                      // Leaves the ini with only the Hidden attribute, replacing any others.
                      SetFileAccess(@"SceneryInstaller.ini", false, true);
                  }

                  Console.WriteLine(@"Installation successful." + '\n');
                 
                }//Fin del try
                catch (FileNotFoundException)
                { MessageBox.Show(@"Could not find the file ""Scenery.cfg"". You will need to add the area manually through the ""Scenery library"" menu in FSX",
                                  @"File not found: ""Scenery.cfg""", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                catch (FileLoadException)
                { MessageBox.Show(@"There were problems loading the file ""Scenery.cfg"". You will need to add the area manually through the ""Scenery library"" menu in FSX.",
                                  @"File not loaded: ""Scenery.cfg""", MessageBoxButtons.OK, MessageBoxIcon.Warning); } 
                catch (Exception Ex)
                //Cuando ocurren errores que no pudieron ser capturados por Try..Catch
                { 
                 // Catches everything else, including backup copy failures and errors while
                 // writing the ini.
                 MessageBox.Show  ("There were some problems during the installation." + '\n' + "Error description: " + Ex.Message + '\n' + "However, the new area was correctly installed." + '\n' + "To avoid problems, is recommended that FSX should not be running while installing new scenery areas.",
                                   @"External installation problem",
                                   MessageBoxButtons.OK,
                                   MessageBoxIcon.Warning);
                }
            }//Fin del install

            else if (InstalarDesinstalar.Equals("uninstall"))
            {
                try //Captura de errores
                {
                    //Se obtienen los parámetros para eliminar el área instalada del archivo Scenery.cfg
                    string[] ScenarioData=null; //Variable que almacenará todos los datos de la instalación

                   
                    // The path is relative, so uninstall must run from the same current directory
                    // the install used.
                    if (File.Exists("SceneryInstaller.ini")) 
                    {//Si el archvo SceneryInstaller.ini existe


                        //Se cargan los datos desde el *.ini
                        scf = new FileStream("SceneryInstaller.ini", System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        byte[] raw_bytes = new byte[scf.Length];
                        scf.Read(raw_bytes, 0, (int)scf.Length);
                        scf.Close();
                        // The fields are [0] the "[Area.N]" header, [1] the title and [2] the
                        // layer. A wrong key or damaged file throws a CryptographicException,
                        // which the general catch below handles.
                        ScenarioData = Encryption.DecryptString(raw_bytes, "ENCRYPTION_KEY_PLACEHOLDER", true).Split('|');

                    }
                    else
                    {
                        // Returns before touching Scenery.cfg, so no backup is made and nothing
                        // changes.
                        MessageBox.Show(@"Could not find the file ""SceneryInstaller.ini"". There is not a specified area to uninstall.",
                                        @"File not found: ""SceneryInstaller.ini""", MessageBoxButtons.OK, MessageBoxIcon.Warning); return;
                      }

                    
          //Antes de desinstalar, el archivo Scenery.cfg se respalda en caso necesario

                    Console.WriteLine(@"Making a backup file of ""Scenery.cfg"" before uninstalling..." + '\n');

                    // The backup is named after the title stored in the ini, not the title
                    // argument, which is always empty for uninstall.
                    File.Copy(RutaDelScenery + "Scenery.cfg", RutaDelScenery + "Scenery_CFG_before_uninstalling_" + ScenarioData[1].Trim() + ".cfg", true);

                    Console.WriteLine(@"Backup file of ""Scenery.cfg"" created successfully." + '\n');

                    
                    //Abrir el archivo Scenery.cfg para leer
                    sc = new StreamReader(RutaDelScenery + "Scenery.cfg", System.Text.Encoding.Default);
                    // Not trimmed here: blank lines are kept and collapsed by the loop below.
                    string scs = sc.ReadToEnd().Replace("\r", "");
                    string[] scss = scs.Split('\n');
                    sc.Close();

                    //Abrir archivo para escribir (en memoria: Scenery.cfg se reemplaza sólo cuando se ha escrito completo)
                    scw = new StreamWriter(new MemoryStream(), System.Text.Encoding.Default);
                    scw.AutoFlush = true;


                    // Tracks whether the previous written line was blank, so a run of blank lines
                    // is written as one.
                    bool WasLastEmpty = false;     //Variable que simplificará la escritura del nuevo archivo entepado de líneas vacías
                    // Set once, at the removed header. After that, every later [Area.] header is
                    // renumbered down.
                    bool WillDelete = false;       //Variable que indica si el área puede ser borrada
                    int  temporalnum = 0;          //Número de área temporal
                    // int.Parse throws on a non-numeric layer field, which the general catch
                    // handles.
                    int  ScenarioDataINI = int.Parse(ScenarioData[2]);//Layer del área a eliminar

                //Escribir Scenery.cfg después de desinstalar
                    for (int i = 0; i < scss.Length; i++)
                    {
                        // Jumping 6 puts i on header+6, so the header and the five lines after it
                        // are dropped, matching the six lines install writes. The !WillDelete
                        // guard means only the first matching header is removed.
                        if ( (scss[i].Trim().Equals(ScenarioData[0].Trim())) && !WillDelete ) { i += 6; WillDelete = true; } //Si encuentra la posición en Scenery.cfg  del área a borrar, entonces activa la variable de borrado.


                            // Only the first of several blank lines in a row is written.
                            if (scss[i].Trim().Equals("") && !WasLastEmpty) //Si la línea actual está vacía y la línea anterior no lo estaba
                            {
                                scw.WriteLine(scss[i].Trim());
                                WasLastEmpty = true;
                            }
                            else if (!scss[i].Trim().Equals(""))//Si la línea actual no está vacía
                            {
                                // StartsWith is checked on the untrimmed line, so a header with
                                // leading spaces is copied unchanged instead of renumbered.
                                if (scss[i].StartsWith("[Area.") && WillDelete != false)//Si la línea se trata de un número del área, y la variable de borrado está habilitada, disminuye en uno el número de área de las demás que se encuentran después del área a eliminar
                                { 
                                  // "[Area.044]" parses to 44 and is written as "[Area.43]".
                                  // Leading zeros are not kept.
                                  temporalnum = int.Parse(scss[i].Substring(6, scss[i].Trim().Length - 7));
                                  scss[i] = "[Area." + (temporalnum - 1).ToString() + "]";
                                  scw.WriteLine(scss[i].Trim());
                                  WasLastEmpty = false;
                                }

                                else if (scss[i].StartsWith("Layer="))//Si la línea se trata del layer de las áreas, dependiendo del layer asignado, se disminuirá o no en uno
                                {
                                   // This applies to every area in the file, before or after the
                                   // removed one. With a removed layer of 41, "Layer=45" becomes
                                   // "Layer=44", while 41 and lower stay as they are.
                                   if ( int.Parse(scss[i].Substring(6).Trim()) > ScenarioDataINI )
                                   {
                                      scss[i] = "Layer=" + (int.Parse(scss[i].Substring(6).Trim()) - 1).ToString();
                                      scw.WriteLine(scss[i].Trim());
                                      WasLastEmpty = false;
                                   }
                                   else
                                   { 
                                       scw.WriteLine(scss[i].Trim());
                                       WasLastEmpty = false;
                                   }

                                }
                                else//Si la línea no se encuentra en los casos anteriores, directamente escribe al archivo Scenery.cfg
                                {
                                  scw.WriteLine(scss[i].Trim());
                                  WasLastEmpty = false;
                                }

                            }//Fin del else
                   
                    }

                    // Replaces the whole file at once with the buffered bytes. Because AutoFlush
                    // is on, the MemoryStream already holds every line.
                    File.WriteAllBytes(RutaDelScenery + "Scenery.cfg", ((MemoryStream)scw.BaseStream).ToArray());

          //Deletes config file for SceneryInstaller
                    File.Delete(@"SceneryInstaller.ini");


                    // Closed only after ToArray has copied the buffer, since closing the writer
                    // also closes the MemoryStream.
                    scw.Close();

                    Console.WriteLine(@"Uninstallation successful." + '\n');
               
                }//Fin del try
                catch (FileNotFoundException)
                {
                    MessageBox.Show(@"Could not find the file ""Scenery.cfg"". You will need to delete the area manually through the scenery library menu in FSX",
                                    @"File not found: ""Scenery.cfg""", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                catch (FileLoadException)
                {
                    MessageBox.Show(@"There were problems loading the file ""Scenery.cfg"". You will need to delete the area manually through the ""Scenery library"" menu in FSX.",
                                    @"File not loaded: ""Scenery.cfg""", MessageBoxButtons.OK, MessageBoxIcon.Warning); } 
                catch (Exception Ex)
                //Cuando ocurren errores que no pudieron ser capturados por Try..Catch
                { 
                    MessageBox.Show  ("There were some problems during the uninstallation." + '\n' + "Error description: " + Ex.Message + '\n' + "However, the new area was correctly uninstalled." + '\n' + "To avoid problems, is recommended that FSX should not be running while uninstalling new scenery areas.",
                                         @"External uninstallation problem", MessageBoxButtons.OK, MessageBoxIcon.Warning); 
                }
            
            }//Fin del uninstall

        }//Fin de la función EditarEscenario()


        /// <summary>
        /// Besides printing, this is where RutaDelScenery gets set, through
        /// ObtenerOSyAsignarRutaDelScenery, so it must run before EditarEscenario.
        /// </summary>
        private static void LogoInfo()
        { 
           Console.Clear();
           Console.Title = "Scenery Installer - Sample Author CC 2011";
           Console.CursorVisible = false;

           Console.WriteLine("*********************************************************");
           Console.WriteLine("*       Scenery Installer - Sample Author CC 2011       *");
           Console.WriteLine("*********************************************************");

           Console.WriteLine();

           Console.WriteLine(" System info:");
           Console.WriteLine('\n');

           ObtenerOSyAsignarRutaDelScenery();
           Console.WriteLine();

           // Prints the common language runtime version reported by Environment.Version.
           Console.WriteLine(" - .NET Framework 2.0 installed version: " + Environment.Version.ToString());
           Console.WriteLine();

           Console.WriteLine("*********************************************************" + '\n' + '\n');
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF" and a 16-byte
        /// MD5 gives 32 characters. The comparison with the literal in Main is case-sensitive, so
        /// the uppercase "X2" format matters.
        /// </summary>
        private static string ByteArrayToString(byte [] arrInput)
        {
            int i;
            StringBuilder sOutput = new StringBuilder(arrInput.Length);
            for ( i=0; i < arrInput.Length; i++)
            {
              sOutput.Append(arrInput[i].ToString("X2"));
            }
            return sOutput.ToString().Trim();
        }

        static void Main(string[] args)
        {


            //Proteger ejecutable
            if (!File.Exists(@"Licencia - Scenery Installer.txt"))
            { MessageBox.Show("No se encontró el archivo de licencia \"Licencia - Scenery Installer.txt\", el cual debe incluir junto a la aplicación para su redistribución.",
                              "No se puede ejecutar la aplicación", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                // Application.Exit does not stop Main, so the return on the next line is what ends
                // the program here.
                Application.Exit();
                return; }

            
            byte[] md5LicenseBytes;  
            // The expected digest as 32 uppercase hex characters, the same form ByteArrayToString
            // produces.
            string ValidateLicenseHash = "33E99FB59440865D940D554C4AC2D83A"; //If the license file has been modified or is not genuine, the application cannot continue with installation or uninstallation.

            // The relative path is resolved against the current directory. FileMode.Open throws if
            // the file disappears between the Exists check and this line.
            FileStream LicenseFile = new FileStream(@"Licencia - Scenery Installer.txt", FileMode.Open); //License file must be in the same directory as program, so it can be validated against exe file in execution.
            

            // Hashes the raw bytes of the whole file, so any change, including line endings or
            // encoding, gives a different digest.
            md5LicenseBytes = MD5.Create().ComputeHash(LicenseFile);

            if (!(ByteArrayToString(md5LicenseBytes).Equals(ValidateLicenseHash)) )
            { LicenseFile.Close();
              MessageBox.Show("El archivo de licencia encontrado no pertenece a esta aplicación o fue modificado.",
                              "No se puede ejecutar la aplicación", MessageBoxButtons.OK, MessageBoxIcon.Stop);
              Application.Exit();
              return; }

            LicenseFile.Close(); 


            //Proteger ejecutable

            LogoInfo();
        

            // The three-argument form is install, title, noini. The action and flag are matched in
            // lowercase, while the title keeps its case and is only trimmed.
            if (args.Length.Equals(3) && ((args[0].Trim().ToLower()).Equals("install")) && (args[2].Trim().ToLower()).Equals("noini")) //Instalar con opción noini
            {
                EditarEscenario(args[0].Trim().ToLower(), args[1].Trim(), true); //Crea el escenario
            }
            else
            {
                // Two arguments means install with the ini written. The action is matched
                // case-insensitively.
                if (args.Length.Equals(2) && args[0].Trim().ToLowerInvariant().Equals("install")) 
                { EditarEscenario(args[0].Trim().ToLower(), args[1].Trim(), false); }//Instalar con parámetros mínimos

                else if ((args.Length.Equals(1)) && (args[0].Trim().ToLower().Equals("uninstall")))
                { EditarEscenario(args[0].Trim().ToLower(), "", false); }//Desintalar con parámetros mínimos
                    
                else
                {
                    // Any other argument count or action ends up here and waits for a key without
                    // touching any file.
                    Console.WriteLine("What are you trying to do, buddy? :)");
                    Console.ReadKey();
                }
            }


            Console.CursorVisible = true;

            Application.Exit();

        }

    }//Fin de class Program



    /// <summary>
    /// Wraps Triple DES in ECB mode with PKCS7 padding. Both methods must be called with the same
    /// key string and useHashing flag for a round trip to work.
    /// </summary>
    class Encryption //Class para encriptar y desencriptar texto

    {
         /// <summary>
         /// Encrypt a string using dual encryption method. Return a encrypted cipher Text
         /// </summary>
         /// <param name="toEncrypt">string to be encrypted</param>
         /// <param name="key">encryption key</param>
         /// <param name="useHashing">use hashing? send to for extra secirity</param>
         /// <returns></returns>
          public static byte[] EncryptString(string toEncrypt, string key, bool useHashing) 
          {
                     byte[] keyArray;
                     // The plaintext is encoded as UTF-8, matching the UTF-8 decoding in
                     // DecryptString.
                     byte[] toEncryptArray = System.Text.UTF8Encoding.UTF8.GetBytes(toEncrypt);
                     if (useHashing)
                     {
                         MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                         // MD5 yields 16 bytes, a valid two-key Triple DES key length. On the
                         // unhashed path the key's UTF-8 bytes must be 16 or 24 long, or the Key
                         // setter throws.
                         keyArray = hashmd5.ComputeHash(System.Text.UTF8Encoding.UTF8.GetBytes(key));
                     }
                     else
                         keyArray = System.Text.UTF8Encoding.UTF8.GetBytes(key);

                     TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                     tdes.Key = keyArray;
                     tdes.Mode = CipherMode.ECB;
                     tdes.Padding = PaddingMode.PKCS7;

                     ICryptoTransform cTransform = tdes.CreateEncryptor();
                     // Output is the input rounded up to the next multiple of 8, and a full
                     // padding block is added even when the input is already aligned: 20 bytes
                     // give 24, and 16 bytes also give 24.
                     byte[] toReturn = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                     // Clear releases the provider's resources, including its key material.
                     tdes.Clear();
                     return toReturn;
          }

          /// <summary>
          /// DeCrypt a string using dual encryption method. Return a DeCrypted clear string
          /// </summary>
          /// <param name="toDecrypt">encrypted bytes</param>
          /// <param name="key">encryption key</param>
          /// <param name="useHashing">Did you use hashing to encrypt this data? pass true is yes</param>
          /// <returns></returns>
          public static string DecryptString(byte[] toDecrypt, string key, bool useHashing)
          {
                     byte[] keyArray;
                     if (useHashing)
                     {
                         MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                         keyArray = hashmd5.ComputeHash(System.Text.UTF8Encoding.UTF8.GetBytes(key));
                     }
                     else
                         keyArray = System.Text.UTF8Encoding.UTF8.GetBytes(key);

                     TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                     tdes.Key = keyArray;
                     tdes.Mode = CipherMode.ECB;
                     tdes.Padding = PaddingMode.PKCS7;

                     ICryptoTransform cTransform = tdes.CreateDecryptor();
                     byte[] toReturn = cTransform.TransformFinalBlock(toDecrypt, 0, toDecrypt.Length);
                     tdes.Clear();
                     // Decodes with UTF-8 to mirror the encoding used in EncryptString.
                     return System.Text.UTF8Encoding.UTF8.GetString(toReturn);
          }
         
     }//Fin de class Encryption

}
