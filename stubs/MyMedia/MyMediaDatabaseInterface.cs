// Stand-in for the MyMedia framework's database interface, which no registry serves: only the
// members that KeywordExtractor calls. The catalog, modules, keywords and enriched marks live in
// one XML file, named by the MyMediaCatalog setting of the program's .config file (relative to the
// program's folder); it is read when the interface is created and written on each change.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MyMediaProject.RecommenderSystem.Core;

namespace MyMediaProject.RecommenderSystem.Core
{
    public class Module
    {
        public int ModuleId { get; set; }
    }

    public class ItemTitle
    {
        public string Title { get; set; }
    }

    public class ItemDescription
    {
        public string Description { get; set; }
    }

    public class CatalogItem
    {
        public int ItemId { get; set; }
        public EntitySet<ItemTitle> ItemTitles { get; set; }
        public EntitySet<ItemDescription> ItemDescriptions { get; set; }
    }
}

namespace DatabaseInterface
{
    public class MyMediaDatabaseInterface
    {
        private readonly string file;
        private readonly XDocument catalog;

        public MyMediaDatabaseInterface()
        {
            file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["MyMediaCatalog"]);
            catalog = XDocument.Load(file);
        }

        /// <summary>
        /// The module with this name and organization, created with a new id when absent.
        /// </summary>
        public Module CreateModule(string name, string organization)
        {
            XElement module = catalog.Root.Elements("module").FirstOrDefault(m => (string)m.Attribute("name") == name && (string)m.Attribute("organization") == organization);
            if (module == null)
            {
                int id = catalog.Root.Elements("module").Select(m => (int)m.Attribute("id")).DefaultIfEmpty(0).Max() + 1;
                module = new XElement("module", new XAttribute("id", id), new XAttribute("name", name), new XAttribute("organization", organization));
                catalog.Root.Add(module);
                Save();
            }
            return new Module { ModuleId = (int)module.Attribute("id") };
        }

        public List<int> getItems()
        {
            return Items().Select(Id).ToList();
        }

        /// <summary>
        /// The items that the dependency module has marked enriched and the module has not; with
        /// dependency -1, every item that the module has not marked.
        /// </summary>
        public List<int> getProcessedBy(int dependencyId, int moduleId)
        {
            return getProcessedBy(dependencyId, moduleId, DateTime.MinValue);
        }

        /// <summary>
        /// As getProcessedBy(dependencyId, moduleId), limited to the items that the dependency
        /// marked at or after since; with dependency -1, to the items added at or after since.
        /// </summary>
        public List<int> getProcessedBy(int dependencyId, int moduleId, DateTime since)
        {
            return Items()
                .Where(item => Mark(item, moduleId) == null)
                .Where(item => dependencyId == -1
                    ? (DateTime)item.Attribute("added") >= since
                    : (DateTime?)Mark(item, dependencyId)?.Attribute("at") >= since)
                .Select(Id).ToList();
        }

        public CatalogItem getItem(int id)
        {
            XElement item = Item(id);
            var titles = new EntitySet<ItemTitle>();
            titles.AddRange(item.Elements("title").Select(t => new ItemTitle { Title = t.Value }));
            var descriptions = new EntitySet<ItemDescription>();
            descriptions.AddRange(item.Elements("description").Select(d => new ItemDescription { Description = d.Value }));
            return new CatalogItem { ItemId = id, ItemTitles = titles, ItemDescriptions = descriptions };
        }

        public void addKeyword(int itemId, string keyword, Module module)
        {
            Item(itemId).Add(new XElement("keyword", new XAttribute("module", module.ModuleId), keyword));
            Save();
        }

        /// <summary>
        /// Marks the item enriched by the module, now; a mark that is there already takes the new time.
        /// </summary>
        public void markEnriched(int itemId, Module module)
        {
            XElement item = Item(itemId);
            XElement mark = Mark(item, module.ModuleId);
            if (mark == null)
            {
                mark = new XElement("enriched", new XAttribute("module", module.ModuleId));
                item.Add(mark);
            }
            mark.SetAttributeValue("at", DateTime.Now);
            Save();
        }

        private IEnumerable<XElement> Items()
        {
            return catalog.Root.Elements("item");
        }

        private XElement Item(int id)
        {
            return Items().First(i => Id(i) == id);
        }

        private static int Id(XElement item)
        {
            return (int)item.Attribute("id");
        }

        private static XElement Mark(XElement item, int moduleId)
        {
            return item.Elements("enriched").FirstOrDefault(m => (int)m.Attribute("module") == moduleId);
        }

        private void Save()
        {
            catalog.Save(file);
        }
    }
}
