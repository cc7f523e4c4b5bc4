/*
 * Reads an XML configuration into fields, builds a UIMA tagging wrapper from it, then picks
 * catalog items through the database interface and stores each tagged span of their descriptions
 * as a keyword for the configured module. Main calls readConfiguration before run, because run
 * relies on the module names, the wrapper and the selection settings that readConfiguration fills
 * in. Items are taken either all at once or through getProcessedBy, which can be narrowed by a
 * dependency module and a since date. Each item is marked enriched once its descriptions are
 * tagged, and the wrapper is finished after the whole queue.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using DatabaseInterface;
using System.Xml;
using MyMediaProject.RecommenderSystem.Core;

namespace minoto
{
	public class KeywordExtractor {
		private String name;
		private String organization;
		private String dependencyName;
		private String dependencyOrganization;
		private String descriptor;
		private Boolean processAll;
		/// <summary>
		/// DateTime.MinValue means no since tag was read, and run then calls the getProcessedBy
		/// overload that takes no date.
		/// </summary>
		DateTime since = DateTime.MinValue;
		private List<AnnotationType> annotations;
		
		private UIMAWrapper wrapper;
		
		private MyMediaDatabaseInterface mminterface;
		
		public KeywordExtractor(){
			mminterface = new MyMediaDatabaseInterface();
			annotations = new List<AnnotationType>();
		}
		
		/// <summary>
		/// With a null argument, config.xml in the current directory is read. Elements are matched
		/// by name at any depth. The Read after a start tag moves to the next node, so the field
		/// gets the element's text.
		/// </summary>
		private void readConfiguration(String config){
			String file = config;
			
			if(config==null){
				file = Environment.CurrentDirectory+"\\config.xml";
			}
			
			XmlTextReader reader = new XmlTextReader(file);
			reader.XmlResolver = null;
			
			// While inside a dependency element, name and organization go to the dependency
			// fields. Everywhere else they go to the module's own fields.
			Boolean isDependency = false;
			// Each annotation start tag creates a new object. The type, field and keywordType tags
			// fill it in, and the annotation end tag adds it to the list.
			AnnotationType currAnnotationType = null;
			// The reader is closed when the loop ends or throws.
			using(reader)
			while(reader.Read()){
				if((reader.NodeType == XmlNodeType.Element) && (reader.Name.Equals("name"))){
					if(isDependency){
						reader.Read();
						dependencyName = reader.Value;
					}else{
						reader.Read();
						name = reader.Value;
					}
				}
				
				if((reader.NodeType == XmlNodeType.Element) && (reader.Name.Equals("organization"))){
					if(isDependency){
						reader.Read();
						dependencyOrganization = reader.Value;
					}else{
						reader.Read();
						organization = reader.Value;
					}
				}
				
				if((reader.NodeType == XmlNodeType.Element) && (reader.Name.Equals("dependency"))){
					isDependency = true;
				}
				
				if((reader.NodeType == XmlNodeType.EndElement) && (reader.Name.Equals("dependency"))){
					isDependency = false;
				}
				
				if((reader.NodeType == XmlNodeType.Element) && (reader.Name.Equals("annotation"))){
					currAnnotationType = new AnnotationType();
				}
				
				if((reader.NodeType == XmlNodeType.Element) && (reader.Name.Equals("type"))){
					reader.Read();
					currAnnotationType.setType(reader.Value);
				}
				
				
				if((reader.NodeType == XmlNodeType.Element) && (reader.Name.Equals("field"))){
					reader.Read();
					currAnnotationType.setField(reader.Value);
				}
				
				
				if((reader.NodeType == XmlNodeType.Element) && (reader.Name.Equals("keywordType"))){
					reader.Read();
					currAnnotationType.setKeywordType(reader.Value);
				}
				
				
				if((reader.NodeType == XmlNodeType.EndElement) && (reader.Name.Equals("annotation"))){
					annotations.Add(currAnnotationType);
				}
				
				if((reader.NodeType == XmlNodeType.Element) && (reader.Name.Equals("descriptor"))){
					reader.Read();
					descriptor = reader.Value;
				}
				
				// Only the presence of an all element matters; its content is ignored.
				if((reader.NodeType == XmlNodeType.Element) && (reader.Name.Equals("all"))){
					processAll = true;
				}
				
				if((reader.NodeType == XmlNodeType.Element) && (reader.Name.Equals("since"))){
					reader.Read();
					try{
						// The value must look like year-month-day, a space, then hours:minutes.
						// Each parse error is logged and rethrown, so Main prints it and does not
						// run.
						since = DateTime.ParseExact(reader.Value,"yyyy'-'MM'-'dd HH':'mm",null);
					}catch(ArgumentNullException e){
						Console.WriteLine("DateTime argument in since tag is empty");
						throw e;
					}catch(ArgumentException e){
						Console.WriteLine("DateTime argument in since tag is invalid");
						throw e;
					}catch(FormatException e){
						Console.WriteLine("DateTime argument in since tag is invalid: use yyyy-MM-dd HH:mm");
						throw e;
					}
				}
				
			
			}
			// The wrapper is built only after the whole file is read, so the descriptor and every
			// annotation type are known by then.
			wrapper = new UIMAWrapper(descriptor);
			
			foreach(var annotation in annotations){
				wrapper.addAnnotationType(annotation);
			}
		
		}
		public void run(){
			MyMediaProject.RecommenderSystem.Core.Module module = mminterface.CreateModule(name,organization);
			
			
			MyMediaProject.RecommenderSystem.Core.Module depModule = null;
			
			if(dependencyName != null){
				depModule = mminterface.CreateModule(dependencyName,dependencyOrganization);
			}
			
			
			List<int> processQueue = null;
			
			// processAll takes priority, so any dependency or since setting is ignored.
			if(processAll){
				processQueue = mminterface.getItems();
			}else{
			
				if(depModule != null){
					
					if(since.CompareTo(DateTime.MinValue)==0){
						processQueue = mminterface.getProcessedBy(depModule.ModuleId,module.ModuleId);
					}else{
						processQueue = mminterface.getProcessedBy(depModule.ModuleId,module.ModuleId,since);
					}
				}else{
					
					if(since.CompareTo(DateTime.MinValue)==0){
						// -1 is passed as the dependency id when no dependency module is
						// configured.
						processQueue = mminterface.getProcessedBy(-1,module.ModuleId);
					}else{
						processQueue = mminterface.getProcessedBy(-1,module.ModuleId,since);
					}
					
				
				}
			}
			
			// Each annotation returned by the wrapper for a description is stored as one keyword
			// of the item, under this module.
			foreach(var id in processQueue){
				MyMediaProject.RecommenderSystem.Core.CatalogItem item = mminterface.getItem(id);
				EntitySet<ItemDescription> descriptions = item.ItemDescriptions;
				
				
				
				foreach(var descr in descriptions){
					
					String text = descr.Description;

					LinkedList<AnnotationWrapper> ptext = wrapper.tag(text);
					
					foreach(var annot in ptext){
						String keyword = annot.getText();
						Console.WriteLine(keyword);
						
						mminterface.addKeyword(item.ItemId,keyword,module);
						
						Console.WriteLine("Keyword "+keyword);
					}
					
				}
				
				// The item is marked only after all its descriptions are tagged. The log line uses
				// the first of its titles.
				mminterface.markEnriched(item.ItemId,module);
				Console.WriteLine("Done processing: "+item.ItemTitles[0].Title);
				
			}
			wrapper.finish();
		}
		
		public static void Main (String[] args)
		{
			KeywordExtractor ke = new KeywordExtractor();
			try{
				if(args.Length>0){
					ke.readConfiguration(args[0]);
				}else{
					ke.readConfiguration(null);
				}
			}catch(XmlException){
				Console.WriteLine("Can't find configuration file, you can use the standard config.xml in the base directory");
				return;
			}catch(Exception e){
				Console.WriteLine("The following error occured: "+e.Message);
				return;
			}
			
			try{
			ke.run();
			}catch(Exception e){
				Console.WriteLine("The following error occured: "+e.Message);
				Console.WriteLine("The following error occured: "+e.StackTrace);
				
			}
			
		}
	}
}
