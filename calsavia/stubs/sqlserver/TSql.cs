// Stand-in for SQL Server (see Program.cs): rewrites the T-SQL that the project sends into SQLite SQL.
// It knows only the constructs the project uses: TOP n, isnull, getdate(), SCOPE_IDENTITY(), DATEADD(day, ...),
// CONVERT(type, x[, style]), CAST(x AS type), substring, + between text, UPDATE alias SET ... FROM
// table AS alias, N'...', and in CREATE TABLE the identity columns and case-insensitive text columns.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Str tokens keep their quotes and Param marks @ names, so the rewrite can tell literals, calls
/// and parameters apart.
/// </summary>
enum Kind { Word, Str, Num, Op, Open, Close, Comma, Param }

record Tok(Kind Kind, string Text)
{
    /// <summary>
    /// Matches only plain words, ignoring case; a bracketed token keeps its brackets, so it never
    /// matches.
    /// </summary>
    public bool Is(string word) => Kind == Kind.Word && string.Equals(Text, word, System.StringComparison.OrdinalIgnoreCase);
}

static class TSql
{
    /// <summary>
    /// Used both for COLLATE NOCASE in CREATE TABLE and for deciding when + joins text.
    /// </summary>
    static readonly string[] TextTypes = { "nvarchar", "varchar", "nchar", "char", "ntext", "text" };

    /// <summary>
    /// Drops whitespace and comments; each token keeps its text, so joining the tokens with spaces
    /// gives equivalent SQL.
    /// </summary>
    public static List<Tok> Tokenize(string sql)
    {
        var t = new List<Tok>();
        int i = 0;
        while (i < sql.Length)
        {
            char c = sql[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-') { while (i < sql.Length && sql[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*') { int e = sql.IndexOf("*/", i + 2); i = e < 0 ? sql.Length : e + 2; continue; }
            // The N prefix is dropped and doubled quotes stay doubled, so N'it''s' becomes
            // 'it''s'; an unclosed literal is closed at the end of the text.
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\''))
            {
                int s = c == '\'' ? i : i + 1, j = s + 1;
                var sb = new StringBuilder("'");
                while (j < sql.Length)
                {
                    if (sql[j] == '\'') { if (j + 1 < sql.Length && sql[j + 1] == '\'') { sb.Append("''"); j += 2; continue; } break; }
                    sb.Append(sql[j++]);
                }
                t.Add(new Tok(Kind.Str, sb.Append('\'').ToString()));
                i = j + 1;
                continue;
            }
            // A bracketed name ends at the first ] not followed by another, so [a]]b] stays one
            // token with its brackets.
            if (c == '[')
            {
                int e = sql.IndexOf(']', i);
                while (e >= 0 && e + 1 < sql.Length && sql[e + 1] == ']') e = sql.IndexOf(']', e + 2);
                if (e < 0) e = sql.Length - 1;
                t.Add(new Tok(Kind.Word, sql.Substring(i, e - i + 1)));
                i = e + 1;
                continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
            {
                int j = i + 1;
                while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_' || sql[j] == '#' || sql[j] == '@' || sql[j] == '$')) j++;
                // A leading @ makes a parameter such as @konh_id; otherwise the token is a word,
                // covering keywords and names alike.
                t.Add(new Tok(c == '@' ? Kind.Param : Kind.Word, sql.Substring(i, j - i)));
                i = j;
                continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
            {
                int j = i + 1;
                while (j < sql.Length && (char.IsDigit(sql[j]) || sql[j] == '.')) j++;
                t.Add(new Tok(Kind.Num, sql.Substring(i, j - i)));
                i = j;
                continue;
            }
            if (c == '(') { t.Add(new Tok(Kind.Open, "(")); i++; continue; }
            if (c == ')') { t.Add(new Tok(Kind.Close, ")")); i++; continue; }
            if (c == ',') { t.Add(new Tok(Kind.Comma, ",")); i++; continue; }
            string two = i + 1 < sql.Length ? sql.Substring(i, 2) : "";
            // Two-character operators are tried first, so >= is not split; a semicolon also ends
            // up as a one-character Op.
            if (two is "<>" or "!=" or ">=" or "<=" or "||") { t.Add(new Tok(Kind.Op, two)); i += 2; continue; }
            t.Add(new Tok(Kind.Op, c.ToString()));
            i++;
        }
        return t;
    }

    /// <summary>Statements of a batch, split at top-level semicolons.</summary>
    public static List<List<Tok>> Statements(string sql)
    {
        var all = new List<List<Tok>>();
        var cur = new List<Tok>();
        foreach (var tok in Tokenize(sql))
        {
            // Semicolons inside literals are already part of Str tokens, and empty statements are
            // dropped.
            if (tok.Kind == Kind.Op && tok.Text == ";") { if (cur.Count > 0) all.Add(cur); cur = new List<Tok>(); }
            else cur.Add(tok);
        }
        if (cur.Count > 0) all.Add(cur);
        return all;
    }

    /// <summary>
    /// For unbalanced input, returns the last index.
    /// </summary>
    static int Match(List<Tok> t, int open)
    {
        int d = 0;
        for (int i = open; i < t.Count; i++)
        {
            if (t[i].Kind == Kind.Open) d++;
            else if (t[i].Kind == Kind.Close && --d == 0) return i;
        }
        return t.Count - 1;
    }

    /// <summary>
    /// Returns 0 when nothing balances the parenthesis.
    /// </summary>
    static int MatchBack(List<Tok> t, int close)
    {
        int d = 0;
        for (int i = close; i >= 0; i--)
        {
            if (t[i].Kind == Kind.Close) d++;
            else if (t[i].Kind == Kind.Open && --d == 0) return i;
        }
        return 0;
    }

    /// <summary>
    /// Rewrites one statement in two passes. The first pass renames functions and reshapes TOP,
    /// CONVERT, CAST and DDL types. The second pass must come after it, because it recognizes text
    /// operands by the new names tds_convert and ifnull.
    /// </summary>
    public static string ToSqlite(List<Tok> input)
    {
        var t = new List<Tok>(input);
        bool ddl = t.Count > 1 && t[0].Is("create") && t[1].Is("table");
        for (int i = 0; i < t.Count; i++)
        {
            var k = t[i];
            // Names are rewritten only when followed by (, so a column named getdate stays as it
            // is.
            bool call = i + 1 < t.Count && t[i + 1].Kind == Kind.Open;
            if (call && k.Is("isnull")) t[i] = new Tok(Kind.Word, "ifnull");
            else if (call && k.Is("substring")) t[i] = new Tok(Kind.Word, "substr");
            else if (call && k.Is("getdate")) t[i] = new Tok(Kind.Word, "tds_getdate");
            else if (call && k.Is("scope_identity")) t[i] = new Tok(Kind.Word, "last_insert_rowid");
            else if (call && k.Is("dateadd") && i + 2 < t.Count && t[i + 2].Kind == Kind.Word)
            {
                t[i] = new Tok(Kind.Word, "tds_dateadd");
                // dateadd(day, 1, x) becomes tds_dateadd('day', 1, x).
                t[i + 2] = new Tok(Kind.Str, "'" + t[i + 2].Text.ToLowerInvariant() + "'");
            }
            else if (call && k.Is("convert"))
            {
                // convert(type[(n)], x[, style]) -> tds_convert('type', x[, style])
                int j = i + 2;
                string type = t[j].Text.ToLowerInvariant();
                int end = j + 1;
                // convert(nvarchar(50), x) becomes tds_convert('nvarchar', x);
                // convert(datetime,@dzien,120) keeps its style as the third argument.
                if (end < t.Count && t[end].Kind == Kind.Open) end = Match(t, end) + 1;
                t.RemoveRange(j, end - j);
                t.Insert(j, new Tok(Kind.Str, "'" + type + "'"));
                t[i] = new Tok(Kind.Word, "tds_convert");
            }
            else if (call && k.Is("cast"))
            {
                // cast(x as type[(n)]) -> tds_convert('type', x)
                int close = Match(t, i + 1), d = 0, asAt = -1;
                // Only an AS at the cast's own depth counts, so a nested cast inside the value is
                // skipped.
                for (int j = i + 2; j < close; j++)
                {
                    if (t[j].Kind == Kind.Open) d++;
                    else if (t[j].Kind == Kind.Close) d--;
                    else if (d == 0 && t[j].Is("as")) asAt = j;
                }
                if (asAt > 0)
                {
                    string type = t[asAt + 1].Text.ToLowerInvariant();
                    // cast((x)+1 as nvarchar) becomes tds_convert('nvarchar', (x)+1); a cast
                    // without AS stays as it is.
                    t.RemoveRange(asAt, close - asAt);
                    t.Insert(i + 2, new Tok(Kind.Str, "'" + type + "'"));
                    t.Insert(i + 3, new Tok(Kind.Comma, ","));
                    t[i] = new Tok(Kind.Word, "tds_convert");
                }
            }
            else if (k.Is("top") && i > 0 && (t[i - 1].Is("select") || t[i - 1].Is("distinct")) && i + 1 < t.Count)
            {
                // select top n ... -> select ... limit n, at the end of that select
                string n = t[i + 1].Kind == Kind.Open ? t[i + 2].Text : t[i + 1].Text;
                // top 1 removes two tokens, top (1) removes four.
                int len = t[i + 1].Kind == Kind.Open ? 4 : 2;
                t.RemoveRange(i, len);
                int d = 0, at = t.Count;
                // LIMIT goes before the first ) that closes an enclosing parenthesis, or at the
                // end. So (select top 1 mag_id from s_magazyny where nazwa=@magazyn) ends in
                // @magazyn limit 1 ), after any ORDER BY.
                for (int j = i; j < t.Count; j++)
                {
                    if (t[j].Kind == Kind.Open) d++;
                    else if (t[j].Kind == Kind.Close && --d < 0) { at = j; break; }
                }
                t.Insert(at, new Tok(Kind.Word, "limit"));
                t.Insert(at + 1, new Tok(Kind.Num, n));
                // Steps back so the token that moved into position i is rewritten too.
                i--;
            }
            else if (ddl && k.Is("identity") && call)
            {
                // int IDENTITY(1,1) PRIMARY KEY -> INTEGER PRIMARY KEY AUTOINCREMENT
                t.RemoveRange(i, Match(t, i + 1) - i + 1);
                // SQLite allows AUTOINCREMENT only on an INTEGER PRIMARY KEY, so the declared type
                // becomes INTEGER and AUTOINCREMENT follows the next KEY word.
                t[i - 1] = new Tok(Kind.Word, "INTEGER");
                int pk = t.FindIndex(i, x => x.Is("key"));
                t.Insert(pk + 1, new Tok(Kind.Word, "AUTOINCREMENT"));
                i--;
            }
            else if (ddl && TextTypes.Any(k.Is) && i > 2)
            {
                // i > 2 skips the table name itself, and (max) is removed entirely.
                if (call && t[i + 2].Is("max")) { t.RemoveRange(i + 1, 3); call = false; }
                int at = call ? Match(t, i + 1) + 1 : i + 1;
                // nvarchar(50) not null becomes nvarchar ( 50 ) COLLATE NOCASE not null, so
                // comparisons on that column ignore case.
                t.Insert(at, new Tok(Kind.Word, "COLLATE"));
                t.Insert(at + 1, new Tok(Kind.Word, "NOCASE"));
            }
        }
        for (int i = 0; i < t.Count; i++)
        {
            // SQLite's + only adds numbers, so 'DD/'+tds_convert('nvarchar', ...) becomes ||,
            // while ifnull(max(num_ndok),0)+1 keeps + because neither side is text.
            if (t[i].Kind == Kind.Op && t[i].Text == "+" && i > 0 && i + 1 < t.Count && (TextBefore(t, i) || TextAfter(t, i + 1)))
                t[i] = new Tok(Kind.Op, "||");
        }
        if (t.Count > 3 && t[0].Is("update")) MoveUpdateFrom(t);
        var sb = new StringBuilder();
        foreach (var k in t) sb.Append(k.Text).Append(' ');
        return sb.ToString();
    }

    // A text operand: a literal, or a call whose result is text (ifnull with a text default, a conversion to text).
    static bool TextBefore(List<Tok> t, int plus)
    {
        // MatchBack finds the opening parenthesis, and the token before it is the function name.
        var l = t[plus - 1];
        if (l.Kind == Kind.Str) return true;
        return l.Kind == Kind.Close && TextCall(t, MatchBack(t, plus - 1) - 1);
    }

    static bool TextAfter(List<Tok> t, int at) => t[at].Kind == Kind.Str || TextCall(t, at);

    static bool TextCall(List<Tok> t, int name)
    {
        if (name < 0 || name + 1 >= t.Count || t[name].Kind != Kind.Word || t[name + 1].Kind != Kind.Open) return false;
        int close = Match(t, name + 1);
        // The quoted type in the first argument decides whether the result is text.
        if (t[name].Is("tds_convert")) return TextTypes.Any(x => t[name + 2].Text.Trim('\'').Equals(x, System.StringComparison.OrdinalIgnoreCase));
        // Counts as text only when the last argument is a single string literal, as in
        // ifnull(x,'').
        if (t[name].Is("ifnull") || t[name].Is("coalesce")) return t[close - 1].Kind == Kind.Str && t[close - 2].Kind == Kind.Comma;
        return false;
    }

    // update a set ... from table as a where ... -> update table as a set ... where ...
    static void MoveUpdateFrom(List<Tok> t)
    {
        // Only a FROM at depth 0 counts, so a FROM in a subquery inside SET is ignored.
        int from = -1, d = 0;
        for (int i = 2; i < t.Count; i++)
        {
            if (t[i].Kind == Kind.Open) d++;
            else if (t[i].Kind == Kind.Close) d--;
            else if (d == 0 && t[i].Is("from")) { from = i; break; }
        }
        // The alias must be the single token between UPDATE and SET; any other form is left
        // unchanged.
        if (from < 0 || !t[2].Is("set")) return;
        int end = t.FindIndex(from, x => x.Is("where"));
        if (end < 0) end = t.Count;
        // update a set x=1 from Dok as a where y=2 becomes update Dok as a set x = 1 where y = 2.
        var table = t.GetRange(from + 1, end - from - 1);
        t.RemoveRange(from, end - from);
        t.RemoveAt(1);
        t.InsertRange(1, table);
    }
}
