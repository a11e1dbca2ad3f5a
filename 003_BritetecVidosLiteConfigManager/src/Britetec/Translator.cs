/*
 * Loads a per-language .ts translation file into a static two-level table (context, then source
 * text, then translated text) and answers lookups through the static Translate overloads,
 * returning the source text when nothing is found. A constructor records the language, sets the
 * thread default culture, picks the file (falling back to English), parses it, then loads a
 * separate XML database merged with a language-specific translation XML, indexed by id and by
 * context. Every lookup attempt, hit or miss, goes through UpdateUsage, which records the matching
 * database elements in LastTranslated and raises LastTranslatedChanged, moved onto DeviceManager's
 * synchronizing object when needed. All state is static, so a second Translator changes the
 * language and merges more contexts into the same table, while LoadDatabase only loads once unless
 * asked to reload. LookupCIDs answers from the cid lists collected while loading the database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec {
    /// <summary>
    /// The translator class to translate any string to another language
    /// </summary>
    public class Translator {
        /// <summary>
        /// Entry state
        /// </summary>
        public enum State { outphased = 0, obsolete = 1, notranslate = 2, duplicate = 3 }
        /// <summary>
        /// Translation state
        /// </summary>
        public enum Trans { Approved = 0, Cache = 1, NoTranslate = 2, Manual = 3, New = 4 }

        /// <summary>
        /// Element names used in the .ts file (NAME, MESSAGE) and attribute names read from and
        /// written to the database elements.
        /// </summary>
        internal const string ID = "id";
        internal const string CID = "cid";
        internal const string CONTEXT = "context";
        internal const string ENTRY_STATE = "state";
        internal const string PARAM = "param";
        internal const string TRANSLATION_STATE = "trans";
        internal const string TRANSLATION = "translation";
        internal const string MESSAGE = "message";
        internal const string NAME = "name";
        internal const string LANG = "lang";
        internal const string TR_DB = "TrDatabase";


        /// <summary>
        /// s_lang is the requested language; s_langFile is the language whose .ts file was actually
        /// chosen, which is "en" after a fallback and empty when no file exists.
        /// </summary>
        private static string s_lang = "en";
        private static string s_langFile = "en";
        private static CultureInfo s_culture = CultureInfo.CurrentCulture;
        /// <summary>
        /// Maps context name to a Hashtable of source text to translation; while null, TryTranslate
        /// returns false and no usage is recorded.
        /// </summary>
        private static Hashtable translator = null;
        /// <summary>
        /// Loaded TrDatabase.xml; UpdateUsage returns at once while it is null, so usage tracking
        /// needs LoadDatabase to have succeeded.
        /// </summary>
        private static XmlDocument databaseDoc = null;
        private static XmlDocument translationDoc = null;
        /// <summary>
        /// The path of the translation database
        /// </summary>
        public static string TranslationDatabasePath = "";

        /// <summary>
        /// Database elements grouped by their context attribute; UpdateUsage also adds here the
        /// elements it creates for texts the database does not contain.
        /// </summary>
        static Dictionary<string, List<XmlElement>> TrElementByContext = new Dictionary<string, List<XmlElement>>();
        /// <summary>
        /// Dictionary translation element for each ID
        /// </summary>
        public static Dictionary<string, XmlElement> TrElementByID = new Dictionary<string, XmlElement>();

        /// <summary>
        /// List of translations that has been translated
        /// </summary>
        public static List<XmlElement> LastTranslated = new List<XmlElement>();

        /// <summary>
        /// Raised when a translation element has been used
        /// </summary>
        public static event Action<XmlElement> LastTranslatedChanged;

        /// <summary>
        /// Language that translator shoud translate to
        /// </summary>
        public static string Language {
            get { return s_lang; }
        }


        /// <summary>
        /// The file for current language
        /// </summary>
        public static string LanguageFile {
            get { return s_langFile; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filename">Path and filename of the translation database without extention and without the language name</param>
        public Translator(string filename) {
            Init(filename, Ut.GetLanguage());
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filename">Path and filename of the translation database without extention and without the language name</param>
        /// <param name="_lang">Language to translate</param>
        public Translator(string filename, string _lang) {
            Init(filename, _lang);
        }

        /// <summary>
        /// Translates a string if it is found in the database  
        /// </summary>
        /// <param name="context">String to identify section in database</param>
        /// <param name="text">String to translate</param>
        /// <returns>The translated string if found, else the input string without translation</returns>
        public static string Translate(string context, string text) {
            // A null text gives an empty string here, whereas the three-argument overload returns
            // null.
            if ( text == null ) {
                return string.Empty;
            }

            string result = null;
            if ( TryTranslate( context, text, out result ) ) {
                return result;
            }

            return text;
        }

        /// <summary>
        /// result starts as the input text, so every false return leaves the caller with the
        /// untranslated text.
        /// </summary>
        static bool TryTranslate(string context, string text, out string result) {
            result = text;

            // Dont translate at all if there is no translation file.
            if ( translator == null ) {
                return false;
            }

            if ( context == null ) {
                return false;
            }

            // Indexing a Hashtable with a missing key yields null, which is treated as an unknown
            // context and recorded as a miss with an empty translation.
            Hashtable messages = (Hashtable)translator[context];
            if ( messages == null ) {
                UpdateUsage( context, text, string.Empty );
                return false;
            }

            string translation = (string)messages[text];
            // An empty translation in the file counts as a miss, so unfinished entries fall back
            // to the source text.
            if ( string.IsNullOrEmpty( translation ) ) {
                UpdateUsage( context, text, string.Empty );
                return false;
            }

            result = translation;
            UpdateUsage( context, text, translation );
            return true;
        }

        /// <summary>
        /// Translates a string if it is found in the database 
        /// </summary>
        /// <param name="text"></param>
        /// <param name="context"></param>
        /// <param name="context2"></param>
        /// <returns></returns>
        public static string Translate(string text, string context, string context2) {

            if ( text == null ) {
                return text;
            }

            // Unlike the two-argument overload, a null context is skipped here instead of ending
            // the search, so only the non-null contexts are tried.
            string result = null;
            // The first context is tried first, then the second. A null text is returned as it is,
            // without reaching the message table lookup.
            if ( context != null && TryTranslate( context, text, out result ) ) {
                return result;
            }

            if ( context2 != null && TryTranslate( context2, text, out result ) ) {
                return result;
            }

            return text;
        }

        /// <summary>
        /// Builds the file name by appending the language and ".ts", e.g. "lang/app_" with "de"
        /// gives "lang/app_de.ts"; if that is missing it tries "lang/app_en.ts", and returns an
        /// empty string when neither exists. s_lang itself is not changed by the fallback.
        /// </summary>
        static string AssignFile(string filename, string _lang) {

            s_langFile = _lang;

            // Check language is supported.
            string file = $"{filename}{_lang }.ts";

            if (!File.Exists(file) )
            {
                Logger.Log("Translator", "File \"" + file + "\" not found.");

                // Try english.
                file = $"{filename}{"en"}.ts";
                s_langFile = "en";

                if ( !File.Exists( file ) ) {
                    // No language found.
                    s_langFile = "";
                    Logger.Log("Translator", "File \"" + file + "\" not found.");
                    return "";
                }
            }

            return file;
        }

        private void Init(string filename, string _lang) {

            // Assign s_lang.
            s_lang = _lang;

            // Create translator.
            if ( translator == null ) {
                translator = new Hashtable();
            }

            string file;
            // With no language given, the current culture's two-letter name is used and the
            // culture settings are left unchanged; that name then also selects the .ts file and
            // the database file.
            if ( string.IsNullOrEmpty( s_lang ) ) {

                // No language found. Set language.
                s_lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            }
            else {

                // Set culture.
                try {
                    // An unknown culture name throws and is only logged, so the same string is
                    // still used to build file names.
                    s_culture = new CultureInfo( s_lang );
                    CultureInfo.DefaultThreadCurrentCulture = s_culture;
                    CultureInfo.DefaultThreadCurrentUICulture = s_culture;
                }
                catch ( Exception exception ) {
                    Logger.Log("Translator", "Error setting culture to " + s_lang + ": " + exception.Message);
                }
            }
            file = AssignFile( filename, s_lang );
            // Without a .ts file the method returns before LoadDatabase, so the database stays
            // unloaded and usage is not tracked.
            if ( file.Length == 0 ) return;

            try {
                // Both steps share one try block: if parsing the .ts file throws, LoadDatabase is
                // skipped.
                Init( file );
                LoadDatabase();
            }
            catch ( Exception exception ) {
                Logger.Log("Translator", "Init error: " + exception.Message);
            }
        }

        public static bool IsDatabaseLoaded {
            // Also requires at least one cid entry, so a database without any cid attributes
            // reports not loaded even though usage tracking works.
            get { return databaseDoc != null && database != null && database.Count > 0; }
        }

        /// <summary>
        /// Parses a .ts file: each child of the root is a context whose name child selects or
        /// creates its message table, and each message child holds the source text as its first
        /// child and the translation as its second. A context name that appears again merges into
        /// the existing table.
        /// </summary>
        private static void Init(string filename) {

            // Callers create the table before calling, since locking a null reference throws.
            lock ( translator ) {
                //translator database
                XmlTextReader reader = new XmlTextReader( filename );
                reader.XmlResolver = null;
                XmlDocument translationDoc = new XmlDocument();
                translationDoc.Load( reader );
                reader.Close();

                Hashtable messages = null;
                string name = "";
                bool isNameLoop = true;
                foreach ( XmlNode my_node in translationDoc.DocumentElement.ChildNodes ) {
                    // A fresh table per context node; it becomes the stored table only when the
                    // name child names a new context, so the name is expected before the messages.
                    messages = new Hashtable();
                    foreach ( XmlNode xn2 in my_node.ChildNodes ) {
                        try {
                            if ( xn2.Name == NAME ) {
                                // Create context.
                                isNameLoop = true;
                                name = xn2.InnerText;
                                if ( translator.Contains( xn2.InnerText ) ) {
                                    messages = translator[xn2.InnerText] as Hashtable;
                                }
                                else {
                                    translator.Add( xn2.InnerText, messages );
                                }
                            }
                            else if ( xn2.Name == MESSAGE ) {
                                isNameLoop = false;

                                // Duplicate message prevention.
                                if ( !messages.Contains( xn2.ChildNodes[0].InnerText ) ) {
                                    // Add translation.
                                    messages.Add( xn2.ChildNodes[0].InnerText, xn2.ChildNodes[1].InnerText );
                                }
                            }
                        }
                        catch ( Exception exception ) {
                            // Errors are handled per node, e.g. a message with fewer than two
                            // children, so one bad entry is logged and parsing goes on; isNameLoop
                            // decides whether the logged section is prefixed with the current
                            // context name.
                            Logger.Log("Translator", "Init error: " + exception.Message);
                            if ( isNameLoop ) {
                                Logger.Log("Translator", "Init error section: " + xn2.OuterXml);
                            }
                            else {
                                Logger.Log("Translator", "Init error section: <name>" + name + "</name>" + xn2.OuterXml);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// set new translation file
        /// </summary>
        /// <param name="file">translation file</param>
        public void SetFile(string @file) {
            // Replaces every loaded context with those from the given file; the language, culture
            // and database are not changed.
            if ( translator != null ) {
                translator.Clear();
                translator = null;
            }
            translator = new Hashtable();
            try {
                Init( @file );
            }
            catch ( Exception exception ) {
                Logger.Log("Translator", "Init error: " + exception.Message);
            }
        }

        /// <summary>
        /// Records which database elements were used for a lookup, matching them by context and
        /// source text.
        /// </summary>
        private static void UpdateUsage(string context, string textToTranslate, string translated) {
            if ( databaseDoc == null ) {
                return;
            }
            // Calls from other threads are re-queued asynchronously on the synchronizing object,
            // so the lists and event handlers are touched on its thread and the recording happens
            // after the call returns.
            if ( DeviceManager.SynchronizingObject?.InvokeRequired == true) {
                DeviceManager.SynchronizingObject.BeginInvoke( new Action( () => {
                    UpdateUsage( context, textToTranslate, translated );
                } ), null );
                return;
            }
            List<XmlElement> trContext;

            List<XmlElement> updateMsgList = new List<XmlElement>();
            if ( TrElementByContext.TryGetValue( context, out trContext ) ) {

                foreach ( XmlElement item in trContext ) {
                    var id = item.GetAttribute( ID );
                    // GetAttribute returns an empty string for a missing attribute, so elements
                    // without an id, or with an id that has no dot, are the ones compared by text.
                    if ( id == null || !id.Contains( "." ) ) {
                        if ( item.InnerText == textToTranslate ) {
                            updateMsgList.Add( item );
                        }
                    }
                }

                // Each text match with an id also pulls in its dotted children, e.g. a match with
                // id "12" adds "12.1" and "12.2". The ToList copy is iterated because
                // updateMsgList grows inside the loop.
                foreach ( XmlElement item in updateMsgList.ToList().Where( x => x.HasAttribute( ID ) ) ) {
                    var id = item.GetAttribute( ID ) + ".";
                    foreach ( XmlElement element in trContext ) {
                        var id2 = element.GetAttribute( ID );
                        if ( id2.StartsWith( id ) ) {
                            updateMsgList.Add( element );
                        }
                    }
                }

                // Distinct drops elements that were added both as a text match and as a child.
                updateMsgList = updateMsgList.Distinct().ToList();
            }
            else {
                trContext = new List<XmlElement>();
                TrElementByContext.Add( context, trContext );
            }

            // With no match, a new message element is created, not attached to the document tree,
            // holding the context, source text and translation; adding it to the context list lets
            // the next lookup of the same text match it by text, since it has no id.
            if ( updateMsgList.Count == 0 ) {
                XmlElement msg = databaseDoc.CreateElement( MESSAGE );
                msg.SetAttribute( CONTEXT, context );
                msg.InnerText = textToTranslate;
                msg.SetAttribute( TRANSLATION, translated );
                trContext.Add( msg );
                updateMsgList.Add( msg );
            }

            // Removing and re-adding keeps each element once in LastTranslated, ordered by most
            // recent use; the event is raised inside the lock for each element.
            foreach ( var xmlElement in updateMsgList ) {
                lock ( LastTranslated ) {
                    if ( LastTranslated.Contains( xmlElement ) ) {
                        LastTranslated.Remove( xmlElement );
                    }
                    LastTranslated.Add( xmlElement );
                    LastTranslatedChanged?.Invoke( xmlElement );
                }
            }
        }

        /// <summary>
        /// Maps a variable key, the id part before the first dot, to the cids collected for it.
        /// </summary>
        private static Dictionary<string, string[]> database = null;

        /// <summary>
        /// Maps id to element for the children of the language file's first node; a repeated id
        /// keeps the last element.
        /// </summary>
        private static Dictionary<string, XmlElement> GetTranslations(string path) {
            Dictionary<string, XmlElement> translations = new Dictionary<string, XmlElement>();
            translationDoc = new XmlDocument();
            translationDoc.XmlResolver = null;
            translationDoc.Load( path );

            foreach ( XmlNode xmlNode in translationDoc.ChildNodes[0].ChildNodes ) {
                XmlElement messageElement = xmlNode as XmlElement;
                if ( messageElement != null ) {
                    string messageId = messageElement.GetAttribute( ID );
                    if ( !string.IsNullOrEmpty( messageId ) ) {
                        translations[messageId] = messageElement;
                    }
                }
            }
            return translations;
        }

        internal static void LoadDatabase(bool reload = false) {

            // Loads only once unless reload is true; if no candidate path matched earlier,
            // database is still null and the search runs again.
            if ( database != null && reload == false ) return;
            string[] possible_path = new string[]
            {
               "../../translations/TrDatabase.xml",
               "../translations/TrDatabase.xml",
               "TrDatabase.xml",
            };
            foreach ( var path in possible_path ) {
                // The language file lies in a database folder next to the candidate's folder, e.g.
                // "../translations/TrDatabase.xml" combined with "../database/TrDatabase_de.xml"
                // resolves to "../translations/database/TrDatabase_de.xml" once GetFullPath
                // removes the "..".
                var path2 = Path.Combine( path, $"../database/TrDatabase_{s_lang.ToLower()}.xml" );
                // The first candidate whose base file and language file both exist is loaded, and
                // the return at the end stops the search.
                if ( File.Exists( path ) ) {
                    var fullPath = Path.GetFullPath( path2 );
                    if ( File.Exists( fullPath ) ) {

                        // Load variable ids.
                        database = new Dictionary<string, string[]>();
                        databaseDoc = new XmlDocument();
                        databaseDoc.XmlResolver = null;
                        databaseDoc.Load( path );

                        var translationsDic = GetTranslations( fullPath );

                        TranslationDatabasePath = fullPath;

                        // set translated strings
                        foreach (XmlNode xmlNode in databaseDoc.ChildNodes[0].ChildNodes) {
                            XmlElement m = xmlNode as XmlElement;
                            if ( m == null ) continue;

                            var m_id = m.GetAttribute( ID );
                            var m_cid = m.GetAttribute( CID );
                            if ( !string.IsNullOrEmpty( m_id ) ) {

                                // Copies the state, translation state, param and translated text
                                // from the language file onto the database element; attributes
                                // missing there are written as empty strings.
                                if ( translationsDic.TryGetValue( m_id, out var trans ) ) {
                                    m.SetAttribute( TRANSLATION_STATE, trans.GetAttribute( TRANSLATION_STATE ) );
                                    m.SetAttribute( ENTRY_STATE, trans.GetAttribute( ENTRY_STATE ) );
                                    m.SetAttribute( PARAM, trans.GetAttribute( PARAM ) );
                                    m.SetAttribute( TRANSLATION, trans.InnerText );
                                }

                                // load cid
                                if ( !string.IsNullOrEmpty( m_cid ) ) {
                                    // The key is the id before the first dot: id "7.2" with cid "a
                                    // b" stores ["a","b"] under "7", and a later "7.3" with cid
                                    // "c" extends it to ["a","b","c"].
                                    string varKey = m_id;
                                    var dot = m_id.IndexOf( '.' );
                                    var cids = m_cid.Split( ' ' );
                                    if ( dot != -1 ) {
                                        varKey = m_id.Substring( 0, dot );
                                    }

                                    /// merge duplicates cid's
                                    if ( database.ContainsKey( varKey ) ) {
                                        var prev_db = new List<string>( database[varKey] );
                                        prev_db.AddRange( cids );
                                        cids = prev_db.ToArray();
                                    }
                                    database[varKey] = cids;

                                }

                                //add to lookup dictinary
                                if ( !TrElementByID.ContainsKey( m_id ) ) TrElementByID.Add( m_id, m );


                                // group trs by context to item improves performance and avoids same text trnslated in different context
                                var trContext_current = m.GetAttribute( CONTEXT );
                                if ( !string.IsNullOrEmpty( trContext_current ) ) {
                                    List<XmlElement> trContext = null;
                                    if ( !TrElementByContext.TryGetValue( trContext_current, out trContext ) ) {
                                        trContext = new List<XmlElement>();
                                        TrElementByContext.Add( trContext_current, trContext );
                                    }
                                    trContext.Add( m );
                                }
                            }
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// verify the translationID exists in the list has reference to a cid
        /// wethere it's a variable end with . then just return cids related to variable
        /// else if it's the whole sentence like brand name or colors, return THE ENTIRE CIDs
        /// </summary>
        /// <param name="translationID">id of transliantion from database</param>
        /// <returns>a list of cids</returns>
        public static string[] LookupCIDs(string translationID) {
            // Returns null for ids shorter than two characters; otherwise the id is cut at its
            // first dot, e.g. "12.3" looks up "12", matching how LoadDatabase built the keys.
            if ( !IsDatabaseLoaded ) return null;
            if ( string.IsNullOrEmpty( translationID ) || translationID.Length < 2 ) return null;
            int index = 0;
            if ( ( index = translationID.IndexOf( "." ) ) != -1 ) {
                translationID = translationID.Substring( 0, index );
            }

            if ( database.TryGetValue( translationID, out var cids ) ) {
                return cids;
            }

            return null;
        }
    }
}
