/*
 * Holds plain string records for annotation types and annotation results, plus a disposable
 * wrapper that keeps unmanaged pointers to an analysis engine, error info and a CAS beside a list
 * of registered annotation types. Callers register types through addAnnotationType, and disposal
 * goes through Dispose(bool), which calls destroy only on explicit disposal.
 */
using System;
using System.Collections.Generic;
using uima;

namespace minoto
{
    public class AnnotationType
    {
        private String type;
        private String field;
        private String keywordType;

        public AnnotationType()
        {
        }

        public void setType(String type)
        {
            this.type = type;
        }

        public void setField(String field)
        {
            this.field = field;
        }

        public void setKeywordType(String keywordType)
        {
            this.keywordType = keywordType;
        }

        public String getType()
        {
            return type;
        }

        public String getField()
        {
            return field;
        }

        public String getKeywordType()
        {
            return keywordType;
        }        
    }

    /// <summary>
    /// Text and type are set once in the constructor and only read afterwards.
    /// </summary>
    public class AnnotationWrapper
    {
        private String text;
        private String type;

        public AnnotationWrapper(String _text, String _type)
        {
            text = _text;
            type = _type;
        }

        public String getText()
        {
            return text;
        }

        public String getType()
        {
            return type;
        }
    }

    public partial class UIMAWrapper : IDisposable
    {
        unsafe private AnalysisEngine* pEngine;
        private int utErrorId;
        unsafe private ErrorInfo* errorInfo;
        unsafe private CAS* tcas;
        private IList<AnnotationType> annotations;

        private void onLoad()
        {
        }

        public void addAnnotationType(AnnotationType annotation)
        {
            // Appends without checking for null or duplicates, so the same type can be registered
            // twice.
            annotations.Add(annotation);
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            // A false argument does nothing here; destroy runs only on the explicit Dispose path.
            if (disposing)
            {
                destroy();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Runs after Dispose(true), so the runtime skips finalizing this object once cleanup
            // is done.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
