// Replacement for the FastString allocation-free string builder: a working builder over System.Text.StringBuilder.
using System.Text;

public class FastString
{
    readonly StringBuilder builder;

    public FastString(int initialCapacity) { builder = new StringBuilder(initialCapacity); }

    public void Set(string text) { builder.Clear(); builder.Append(text); }
    public void Append(string text) => builder.Append(text);
    public void Clear() => builder.Clear();
    public override string ToString() => builder.ToString();
}
