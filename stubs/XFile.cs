/*
 * Stand-in for D3DX's X-file reading (ID3DXFile, its enumeration and data objects): a parser of
 * text .x files ("xof 0302txt 0032" / "0303txt") into a managed tree of data objects. Template
 * declarations are skipped; each data object keeps its template name, its own name, its values in
 * file order (numbers as double, strings), and its child objects and {references} in file order.
 * Binary and compressed files are refused. Every failure is an InvalidDataException with a message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

internal sealed class XFileData
{
    /// <summary>The template name; null for a reference, whose Name is the object it names.</summary>
    public string Type, Name = "";
    public readonly List<object> Values = new();
    public readonly List<XFileData> Children = new();
    int m_Next;

    /// <summary>The next value, read in file order.</summary>
    public object Next() => m_Next < Values.Count ? Values[m_Next++] : throw new InvalidDataException($"{Type} {Name}: too few values");
    public float Float() => Next() is double d ? (float)d : throw new InvalidDataException($"{Type} {Name}: a number was expected");
    public int Int() => (int)Float();
    /// <summary>A count of what follows: no more than the values left.</summary>
    public int Count() => Int() is int n && n >= 0 && n <= Values.Count - m_Next ? n : throw new InvalidDataException($"{Type} {Name}: a count out of range");
    public string String() => Next() as string ?? throw new InvalidDataException($"{Type} {Name}: a string was expected");
    /// <summary>Reading starts again at the first value.</summary>
    public XFileData Rewind()
    {
        m_Next = 0;
        return this;
    }
    public XFileData Child(string Type) => Children.Find(c => c.Type == Type);

    /// <summary>The top-level data objects of a text .x file.</summary>
    public static List<XFileData> Read(string FileName)
    {
        byte[] bytes;
        try
        {
            bytes = File.ReadAllBytes(FileName.Replace('\\', '/'));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
        {
            throw new InvalidDataException($"cannot open {FileName}");
        }
        string s = Encoding.Latin1.GetString(bytes);
        if (s.Length < 16 || !s.StartsWith("xof "))
        {
            throw new InvalidDataException($"{FileName} is not a DirectX .x file");
        }
        if (s.Substring(8, 4) != "txt ")
        {
            throw new InvalidDataException($"{FileName}: only text .x files are read, not format '{s.Substring(8, 4)}'");
        }
        var tokens = Tokenize(s);
        var list = new List<XFileData>();
        for (int i = 0; i < tokens.Count;)
        {
            if (tokens[i] == "template")
            {
                i += 2;
                Expect(tokens, i, "{");
                for (int depth = 0; ; i++)
                {
                    depth += At(tokens, i) == "{" ? 1 : tokens[i] == "}" ? -1 : 0;
                    if (depth == 0)
                    {
                        break;
                    }
                }
                i++;
            }
            else
            {
                list.Add(Parse(tokens, ref i));
            }
        }
        return list;
    }

    static string At(List<string> Tokens, int i) => i < Tokens.Count ? Tokens[i] : throw new InvalidDataException("unexpected end of file");

    static void Expect(List<string> Tokens, int i, string What)
    {
        if (At(Tokens, i) != What)
        {
            throw new InvalidDataException($"'{What}' expected before '{Tokens[i]}' (token {i})");
        }
    }

    /// <summary>`Type [Name] { values, child objects, {references} }` from token i on.</summary>
    static XFileData Parse(List<string> Tokens, ref int i)
    {
        string type = At(Tokens, i++);
        if (type == "{" || type == "}" || type[0] == '"' || IsNumber(type))
        {
            throw new InvalidDataException($"a data object was expected at '{type}' (token {i - 1})");
        }
        var o = new XFileData { Type = type };
        if (At(Tokens, i) != "{")
        {
            o.Name = Tokens[i++];
        }
        Expect(Tokens, i++, "{");
        while (At(Tokens, i) != "}")
        {
            string t = Tokens[i];
            if (t == "{")
            {
                o.Children.Add(new XFileData { Name = At(Tokens, i + 1) });
                Expect(Tokens, i + 2, "}");
                i += 3;
            }
            else if (t[0] == '"')
            {
                o.Values.Add(t.Substring(1));
                i++;
            }
            else if (IsNumber(t))
            {
                o.Values.Add(double.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture));
                i++;
            }
            else
            {
                o.Children.Add(Parse(Tokens, ref i));
            }
        }
        i++;
        return o;
    }

    static bool IsNumber(string t) => double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out _);

    /// <summary>Words, numbers, strings (kept with their opening quote) and braces; separators, array brackets, GUIDs and comments dropped.</summary>
    static List<string> Tokenize(string s)
    {
        var list = new List<string>();
        for (int i = 16; i < s.Length;)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c) || c == ';' || c == ',' || c == '[' || c == ']')
            {
                i++;
            }
            else if (c == '#' || (c == '/' && i + 1 < s.Length && s[i + 1] == '/'))
            {
                while (i < s.Length && s[i] != '\n')
                {
                    i++;
                }
            }
            else if (c == '<')
            {
                i = s.IndexOf('>', i) is int e && e >= 0 ? e + 1 : throw new InvalidDataException("unterminated GUID");
            }
            else if (c == '"')
            {
                int e = s.IndexOf('"', i + 1);
                list.Add(e >= 0 ? s.Substring(i, e - i) : throw new InvalidDataException("unterminated string"));
                i = e + 1;
            }
            else if (c == '{' || c == '}')
            {
                list.Add(c.ToString());
                i++;
            }
            else
            {
                int b = i;
                while (i < s.Length && !char.IsWhiteSpace(s[i]) && ";,{}[]\"<".IndexOf(s[i]) < 0)
                {
                    i++;
                }
                list.Add(s.Substring(b, i - b));
            }
        }
        return list;
    }
}
