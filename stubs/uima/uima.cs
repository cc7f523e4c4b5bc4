// Stand-in for the UIMA C++ framework, which no registry serves: AnalysisEngine, CAS and ErrorInfo
// are unmanaged structs, as UIMAWrapper keeps them, with only the calls that it makes. The engine
// reads each name/value pair of an analysis-engine descriptor's configuration parameter settings as
// an annotation type and a regular expression; processing a text adds one annotation of that type
// for each match, covering the match, with a string feature for each named group.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace uima
{
    /// <summary>
    /// Tells why an engine could not be made; 0 is no error.
    /// </summary>
    public unsafe struct ErrorInfo
    {
        /// <summary>
        /// The descriptor file is missing or is not a descriptor that the engine can read.
        /// </summary>
        public const int DescriptorUnreadable = 1;

        private int errorId;

        public static ErrorInfo* create()
        {
            ErrorInfo* errorInfo = (ErrorInfo*)Marshal.AllocHGlobal(sizeof(ErrorInfo));
            errorInfo->errorId = 0;
            return errorInfo;
        }

        public static void destroy(ErrorInfo* errorInfo)
        {
            Marshal.FreeHGlobal((IntPtr)errorInfo);
        }

        public int getErrorId()
        {
            return errorId;
        }

        internal void setErrorId(int id)
        {
            errorId = id;
        }
    }

    /// <summary>
    /// One annotation of a processed text.
    /// </summary>
    public class AnnotationFS
    {
        private readonly Match match;

        internal AnnotationFS(Match match)
        {
            this.match = match;
        }

        public string getCoveredText()
        {
            return match.Value;
        }

        /// <summary>
        /// The value of the feature named like a group of the rule's expression; null for any other.
        /// </summary>
        public string getStringValue(string feature)
        {
            Group group = match.Groups[feature];
            return group.Success ? group.Value : null;
        }
    }

    /// <summary>
    /// Holds a document's text and the annotations that processing found in it.
    /// </summary>
    public unsafe struct CAS
    {
        private IntPtr state;

        private class State
        {
            internal string text;
            internal readonly List<KeyValuePair<string, AnnotationFS>> annotations = new List<KeyValuePair<string, AnnotationFS>>();
        }

        internal static CAS* create()
        {
            CAS* cas = (CAS*)Marshal.AllocHGlobal(sizeof(CAS));
            cas->state = GCHandle.ToIntPtr(GCHandle.Alloc(new State()));
            return cas;
        }

        public static void destroy(CAS* cas)
        {
            GCHandle.FromIntPtr(cas->state).Free();
            Marshal.FreeHGlobal((IntPtr)cas);
        }

        private State Get()
        {
            return (State)GCHandle.FromIntPtr(state).Target;
        }

        /// <summary>
        /// Drops the text and all annotations, so the CAS can take the next document.
        /// </summary>
        public void reset()
        {
            Get().text = null;
            Get().annotations.Clear();
        }

        public void setDocumentText(string text)
        {
            Get().text = text;
        }

        internal string getDocumentText()
        {
            return Get().text;
        }

        internal void addAnnotation(string type, Match match)
        {
            Get().annotations.Add(new KeyValuePair<string, AnnotationFS>(type, new AnnotationFS(match)));
        }

        /// <summary>
        /// The annotations of one type, in the order they were added.
        /// </summary>
        public IList<AnnotationFS> getAnnotations(string type)
        {
            return Get().annotations.Where(a => a.Key == type).Select(a => a.Value).ToList();
        }
    }

    /// <summary>
    /// An analysis engine made from a descriptor's rules.
    /// </summary>
    public unsafe struct AnalysisEngine
    {
        private IntPtr rules;

        /// <summary>
        /// Makes the engine that the descriptor file describes; null, with the error id set, when
        /// the file can't be read.
        /// </summary>
        public static AnalysisEngine* create(string descriptor, ErrorInfo* errorInfo)
        {
            var parsed = new List<KeyValuePair<string, Regex>>();
            try
            {
                foreach (XElement pair in XDocument.Load(descriptor).Descendants("nameValuePair"))
                {
                    parsed.Add(new KeyValuePair<string, Regex>(pair.Element("name").Value.Trim(), new Regex(pair.Element("value").Value.Trim())));
                }
            }
            catch (Exception)
            {
                errorInfo->setErrorId(ErrorInfo.DescriptorUnreadable);
                return null;
            }
            AnalysisEngine* engine = (AnalysisEngine*)Marshal.AllocHGlobal(sizeof(AnalysisEngine));
            engine->rules = GCHandle.ToIntPtr(GCHandle.Alloc(parsed));
            return engine;
        }

        public static void destroy(AnalysisEngine* engine)
        {
            GCHandle.FromIntPtr(engine->rules).Free();
            Marshal.FreeHGlobal((IntPtr)engine);
        }

        public CAS* newCAS()
        {
            return CAS.create();
        }

        /// <summary>
        /// Adds an annotation to the CAS for each match of each rule in its text.
        /// </summary>
        public void process(CAS* cas)
        {
            string text = cas->getDocumentText() ?? string.Empty;
            foreach (var rule in (List<KeyValuePair<string, Regex>>)GCHandle.FromIntPtr(rules).Target)
            {
                foreach (Match match in rule.Value.Matches(text))
                {
                    cas->addAnnotation(rule.Key, match);
                }
            }
        }

        /// <summary>
        /// Ends the collection of documents; the engine keeps nothing across documents to flush.
        /// </summary>
        public void collectionProcessComplete()
        {
        }
    }
}
