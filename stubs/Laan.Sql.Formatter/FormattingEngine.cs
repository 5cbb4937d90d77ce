// Stand-in for Laan.Sql.Formatter.FormattingEngine (Laan.Sql.Formatter NuGet package, not served here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Laan.Sql.Formatter
{
    /// <summary>
    /// Lays out SQL text: each clause on a line of its own with its body indented below it, one list
    /// item per line, AND/OR conditions and joins on lines of their own, and subqueries indented a
    /// level deeper. Only white space changes and keywords are upper-cased; lines end with CRLF.
    /// </summary>
    public class FormattingEngine
    {
        private const string Indent = "    ";

        private static readonly string[] Phrases =
        {
            "LEFT OUTER JOIN", "RIGHT OUTER JOIN", "FULL OUTER JOIN", "UNION ALL", "GROUP BY", "ORDER BY",
            "PARTITION BY", "INSERT INTO", "DELETE FROM", "INNER JOIN", "LEFT JOIN", "RIGHT JOIN", "FULL JOIN",
            "CROSS JOIN", "CROSS APPLY", "OUTER APPLY"
        };

        private static readonly HashSet<string> Clauses = new HashSet<string>
        {
            "SELECT", "FROM", "WHERE", "GROUP BY", "HAVING", "ORDER BY", "INSERT INTO", "VALUES", "UPDATE", "SET",
            "DELETE", "DELETE FROM", "WITH", "UNION", "UNION ALL", "EXCEPT", "INTERSECT"
        };

        private static readonly HashSet<string> ListClauses = new HashSet<string> { "SELECT", "GROUP BY", "ORDER BY", "SET" };

        private static readonly HashSet<string> Keywords = new HashSet<string>(Clauses.Concat(Phrases).Concat(new[]
        {
            "JOIN", "ON", "AND", "OR", "NOT", "IN", "IS", "NULL", "LIKE", "BETWEEN", "EXISTS", "CASE", "WHEN", "THEN",
            "ELSE", "END", "AS", "DISTINCT", "TOP", "ASC", "DESC", "OVER", "INTO", "ALL", "ANY"
        }));

        private readonly StringBuilder output = new StringBuilder();
        private int lineBegin;
        private bool lineStart;
        private string previous;

        /// <summary>
        /// Formats the SQL text.
        /// </summary>
        /// <param name="sql">The SQL text.</param>
        /// <returns>The laid-out SQL text.</returns>
        public string Execute(string sql)
        {
            List<string> tokens = Merge(Tokenize(sql ?? string.Empty));
            this.output.Clear();
            this.lineBegin = 0;
            this.lineStart = true;
            this.previous = null;

            var outer = new Stack<Scope>();
            var scope = new Scope();
            bool between = false;
            for (int i = 0; i < tokens.Count; i++)
            {
                string word = Keyword(tokens[i]);
                string token = word ?? tokens[i];
                string next = i + 1 < tokens.Count ? Keyword(tokens[i + 1]) : null;
                bool top = scope.Depth == 0;

                if (top && word != null && Clauses.Contains(word) && !(word == "WITH" && tokens.ElementAtOrDefault(i + 1) == "("))
                {
                    this.NewLine(scope.Level);
                    this.Append(token);
                    scope.Clause = word;
                    scope.Body = scope.Level + 1;
                    if (!word.StartsWith("UNION") && word != "EXCEPT" && word != "INTERSECT")
                    {
                        this.NewLine(scope.Body);
                    }
                }
                else if (top && word != null && (word.EndsWith("JOIN") || word.EndsWith("APPLY")))
                {
                    this.NewLine(scope.Level + 1);
                    this.Append(token);
                    scope.Body = scope.Level + 2;
                }
                else if (top && (word == "ON" || ((word == "AND" || word == "OR") && !between)))
                {
                    this.NewLine(scope.Body);
                    this.Append(token);
                }
                else if (top && token == "," && ListClauses.Contains(scope.Clause))
                {
                    this.Append(token);
                    this.NewLine(scope.Body);
                }
                else if (token == "(" && (next == "SELECT" || next == "WITH"))
                {
                    this.Append(token);
                    outer.Push(scope);
                    scope = new Scope { Level = scope.Body + 1 };
                }
                else if (token == ")" && top && outer.Count > 0)
                {
                    scope = outer.Pop();
                    this.NewLine(scope.Body);
                    this.Append(token);
                }
                else if (token == ";")
                {
                    this.Append(token);
                    outer.Clear();
                    scope = new Scope();
                }
                else
                {
                    scope.Depth += token == "(" ? 1 : token == ")" && scope.Depth > 0 ? -1 : 0;
                    this.Append(token);
                    if (token.StartsWith("--"))
                    {
                        this.NewLine(scope.Body);
                    }
                }
                between = word == "BETWEEN" || (between && word != "AND");
            }
            return this.output.ToString().TrimEnd();
        }

        private void NewLine(int level)
        {
            if (this.lineStart)
            {
                this.output.Length = this.lineBegin;
            }
            else
            {
                while (this.output.Length > 0 && this.output[this.output.Length - 1] == ' ')
                {
                    this.output.Length--;
                }
                this.output.Append("\r\n");
                this.lineBegin = this.output.Length;
                this.lineStart = true;
            }
            for (int i = 0; i < level; i++)
            {
                this.output.Append(Indent);
            }
        }

        private void Append(string token)
        {
            if (!this.lineStart && NeedsSpace(this.previous, token))
            {
                this.output.Append(' ');
            }
            this.output.Append(token);
            this.lineStart = false;
            this.previous = token;
        }

        private static bool NeedsSpace(string previous, string token)
        {
            if (token == "," || token == ")" || token == "." || token == ";" || previous == "(" || previous == ".")
            {
                return false;
            }
            // A function name is followed directly by its parenthesis; a keyword is not.
            return token != "(" || !IsWordChar(previous[0]) || Keyword(previous) != null;
        }

        private static string Keyword(string token)
        {
            string upper = token.ToUpperInvariant();
            return Keywords.Contains(upper) ? upper : null;
        }

        private static List<string> Merge(List<string> tokens)
        {
            var merged = new List<string>();
            for (int i = 0; i < tokens.Count; i++)
            {
                string phrase = Phrases.FirstOrDefault(p =>
                {
                    string[] words = p.Split(' ');
                    return i + words.Length <= tokens.Count
                        && words.Select((w, n) => string.Equals(w, tokens[i + n], StringComparison.OrdinalIgnoreCase)).All(b => b);
                });
                merged.Add(phrase ?? tokens[i]);
                i += phrase == null ? 0 : phrase.Split(' ').Length - 1;
            }
            return merged;
        }

        private static List<string> Tokenize(string sql)
        {
            var tokens = new List<string>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                char following = i + 1 < sql.Length ? sql[i + 1] : '\0';
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '-' && following == '-')
                {
                    int end = sql.IndexOf('\n', i);
                    i = end < 0 ? sql.Length : end;
                }
                else if (c == '/' && following == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 2;
                }
                else if (c == '\'' || c == '"' || c == '[')
                {
                    i = EndOfQuoted(sql, i, c == '[' ? ']' : c);
                }
                else if (IsWordChar(c))
                {
                    while (i < sql.Length && IsWordChar(sql[i]))
                    {
                        i++;
                    }
                    // N'...' is one Unicode literal.
                    if (i - start == 1 && (c == 'N' || c == 'n') && i < sql.Length && sql[i] == '\'')
                    {
                        i = EndOfQuoted(sql, i, '\'');
                    }
                }
                else
                {
                    i += new[] { "<=", ">=", "<>", "!=", "!<", "!>" }.Contains(string.Concat(c, following)) ? 2 : 1;
                }
                tokens.Add(sql.Substring(start, i - start).TrimEnd());
            }
            return tokens;
        }

        private static int EndOfQuoted(string sql, int i, char close)
        {
            for (i++; i < sql.Length; i++)
            {
                if (sql[i] == close)
                {
                    if (i + 1 < sql.Length && sql[i + 1] == close)
                    {
                        i++;
                        continue;
                    }
                    return i + 1;
                }
            }
            return sql.Length;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
        }

        private sealed class Scope
        {
            public int Level;
            public int Body;
            public int Depth;
            public string Clause;
        }
    }
}
