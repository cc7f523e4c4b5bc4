using System;
using System.Collections.Generic;
using uima;

namespace minoto
{
    public partial class UIMAWrapper
    {
        /// <summary>
        /// Creates the analysis engine that the descriptor file describes, and its CAS.
        /// </summary>
        unsafe public UIMAWrapper(String descriptor)
        {
            annotations = new List<AnnotationType>();
            errorInfo = ErrorInfo.create();
            pEngine = AnalysisEngine.create(descriptor, errorInfo);
            utErrorId = errorInfo->getErrorId();
            if (utErrorId != 0)
            {
                destroy();
                throw new Exception("Could not create the analysis engine from " + descriptor + ": error " + utErrorId);
            }
            tcas = pEngine->newCAS();
        }

        /// <summary>
        /// Processes the text and returns, for each annotation type in the order added, its
        /// annotations: the value of the type's field, or the covered text where it has none.
        /// </summary>
        unsafe public LinkedList<AnnotationWrapper> tag(String text)
        {
            tcas->reset();
            tcas->setDocumentText(text);
            pEngine->process(tcas);

            LinkedList<AnnotationWrapper> result = new LinkedList<AnnotationWrapper>();
            foreach (AnnotationType annotation in annotations)
            {
                foreach (AnnotationFS fs in tcas->getAnnotations(annotation.getType()))
                {
                    String value = annotation.getField() == null ? fs.getCoveredText() : fs.getStringValue(annotation.getField());
                    result.AddLast(new AnnotationWrapper(value, annotation.getType()));
                }
            }
            return result;
        }

        /// <summary>
        /// Ends the collection and frees the engine.
        /// </summary>
        unsafe public void finish()
        {
            pEngine->collectionProcessComplete();
            destroy();
        }

        /// <summary>
        /// Frees what is still held, so a second call frees nothing.
        /// </summary>
        unsafe private void destroy()
        {
            if (tcas != null)
            {
                CAS.destroy(tcas);
                tcas = null;
            }
            if (pEngine != null)
            {
                AnalysisEngine.destroy(pEngine);
                pEngine = null;
            }
            if (errorInfo != null)
            {
                ErrorInfo.destroy(errorInfo);
                errorInfo = null;
            }
        }
    }
}
