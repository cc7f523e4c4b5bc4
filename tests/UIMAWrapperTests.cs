/*
 * Runs UIMAWrapper against descriptor.xml. One test tags a sentence with Name, read as covered
 * text, and Year, read from its "year" field. The other expects a descriptor file that does not
 * exist to make the constructor throw.
 */
using System;
using System.IO;
using System.Linq;
using minoto;
using Xunit;

namespace Tests
{
    public class UIMAWrapperTests
    {
        private static readonly string Descriptor = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "descriptor.xml");

        [Fact]
        public void TagReturnsEachTypesMatchesInOrderWithTheFieldsValue()
        {
            using (UIMAWrapper wrapper = new UIMAWrapper(Descriptor))
            {
                wrapper.addAnnotationType(Type("Name", null));
                wrapper.addAnnotationType(Type("Year", "year"));

                var tagged = wrapper.tag("Made in 2004 by Howard Hawks. It was shown since 1999 in Saint Ives.");

                // Results are grouped by the order the types were added, then by match order. So
                // both names precede both years, even though 2004 comes first in the text.
                Assert.Equal(new[] { "Name:Howard Hawks", "Name:Saint Ives", "Year:2004", "Year:1999" },
                    tagged.Select(a => a.getType() + ":" + a.getText()));
                wrapper.finish();
            }
        }

        [Fact]
        public void MissingDescriptorThrows()
        {
            // Assert.Throws needs the exact type Exception, which the constructor throws once the
            // error id is nonzero.
            Assert.Throws<Exception>(() => new UIMAWrapper(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "missing.xml")));
        }

        private static AnnotationType Type(string type, string field)
        {
            AnnotationType annotation = new AnnotationType();
            annotation.setType(type);
            annotation.setField(field);
            return annotation;
        }
    }
}
