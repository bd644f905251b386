// Stand-in for SQLiteNetExtensions' TextBlob attribute (that package is not served): sqlite-net
// ignores the marked property, and the data store keeps it as JSON text in the named blob property.
using SQLite;

namespace SQLiteNetExtensions.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class TextBlobAttribute : IgnoreAttribute
{
    public TextBlobAttribute(string textProperty)
    {
        TextProperty = textProperty;
    }

    public string TextProperty { get; }
}
