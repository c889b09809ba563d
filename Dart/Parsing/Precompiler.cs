/*
 * Turns the token stream of a MacroParser into a MacroExpression tree by recursive descent,
 * expanding macro definitions as it goes. Precompile first reads leading "def" definitions, then
 * parses one expression through a precedence chain: with-blocks, &&/||, comparisons, +/-, * and /,
 * member access, indexers and primary terms. Every method shares the parser field and a
 * PrecompilerContext holding definitions, definition parameters, lambda parameters and indexer
 * state; scoped entries are added after taking a marker and removed back to it afterwards. Lambda
 * headers are tried speculatively: consumed tokens are pushed on a stack and put back if no "=>"
 * follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dart.Parsing
{
  public class Precompiler
  {
    /// <summary>
    /// Token source read by every parse method; Precompile sets it, and ParseDefinitions swaps it
    /// only for its own duration.
    /// </summary>
    private MacroParser parser;

    /// <summary>
    /// ParseDefinitions restores the previous parser when it finishes, so the field must be set
    /// again before the expression is parsed. Definitions read here are never removed, so they stay
    /// visible to later calls on this instance.
    /// </summary>
    public MacroExpression Precompile(MacroParser parser)
    {
      ParseDefinitions(parser);
      this.parser = parser;
      return ParseWith();
    }

    /// <summary>
    /// Reads consecutive "def" clauses; the finally block restores the previous parser even when a
    /// syntax error escapes.
    /// </summary>
    public void ParseDefinitions(MacroParser parser)
    {
      var prevParser = this.parser;
      try
      {
        this.parser = parser;
        while (parser.MatchKeyword("def"))
        {
          parser.MoveNext();
          ParseDefinition();
        }
      }
      finally
      {
        this.parser = prevParser;
      }
    }

    /// <summary>
    /// For "with a = 1, f(x) = x * 2 expr" the definitions are visible only while the following
    /// expression (which may hold another with) is parsed; the context is then trimmed back to the
    /// marker taken before them.
    /// </summary>
    private MacroExpression ParseWith()
    {
      if (parser.MatchKeyword("with"))
      {
        var lastIndex = context.GetDefinitionsMarker();
        do
        {
          parser.MoveNext();
          ParseDefinition();
        } 
        while (parser.MatchDelimiter(","));
        var result = ParseWith();
        context.RemoveDefinitions(lastIndex);
        return result;
      }
      return ParseAndOr();
    }

    /// <summary>
    /// Accepts "name(p1, p2) = body" or "name = body"; a name already in the context is rejected.
    /// The body goes through ParseWith, so it may carry its own with-block.
    /// </summary>
    private void ParseDefinition()
    {
      if (parser.TokenType != TokenType.Ident) throw SyntaxErrorException.Create(parser, "Identifier expected");
      var name = parser.TokenText;
      if (context.ContainsName(name)) throw SyntaxErrorException.Create(parser, "Duplicate name");
      // MoveNext consumes the name and returns the type of the token after it.
      if (parser.MoveNext() == TokenType.Delimiter && parser.TokenText == "(")
      {
        var pars = ParseDefinitionParameters();
        if (!parser.MatchDelimiter("=")) throw SyntaxErrorException.Create(parser, "expecting equal sign");
        parser.MoveNext();
        // The parameters are in scope only while the body is parsed, so identifiers in it resolve
        // to DefinitionParameter references.
        var lastIndex = context.GetParametersMarker();
        context.AddParameters(pars);
        var body = ParseWith();
        context.RemoveParameters(lastIndex);
        context.AddDefinition(new MacroDefinition(name, pars, body));
      }
      else if (parser.MatchDelimiter("="))
      {
        parser.MoveNext();
        context.AddDefinition(new MacroDefinition(name, ParseWith()));
      }
      else throw SyntaxErrorException.Create(parser, "syntax errors in definition");
    }

    /// <summary>
    /// Entered with "(" as the current token; each MoveNext consumes the previous token. "(a, b)"
    /// yields [a, b] and leaves the parser past ")"; "()" throws because a name must come first.
    /// </summary>
    private List<DefinitionParameter> ParseDefinitionParameters()
    {
      var parameters = new List<DefinitionParameter>();
      while (true)
      {
        if (parser.MoveNext() != TokenType.Ident) throw SyntaxErrorException.Create(parser, "Definition parameter name expected");
        parameters.Add(new DefinitionParameter(parser.TokenText));
        if (parser.MoveNext() == TokenType.Delimiter && parser.TokenText == ")") break;
        if (!parser.MatchDelimiter(",")) throw SyntaxErrorException.Create(parser, "Syntax error in definition");
      }
      parser.MoveNext();
      return parameters;
    }

    /// <summary>
    /// Left-associative with &amp;&amp; and || on one level: "a || b &amp;&amp; c" becomes ((a ||
    /// b) &amp;&amp; c).
    /// </summary>
    private MacroExpression ParseAndOr()
    {
      var mexp = ParseComparison();
      while (parser.MatchOperator("&&") || parser.MatchOperator("||"))
      {
        string tk = parser.TokenText;
        parser.MoveNext();
        var right = ParseComparison();
        mexp = new MacroBinaryExpression(mexp, right, tk);
      }
      return mexp;
    }

    /// <summary>
    /// Every comparison shares one level and groups to the left: "a &lt; b == c" becomes ((a &lt;
    /// b) == c).
    /// </summary>
    private MacroExpression ParseComparison()
    {
      var mexp = ParsePlusMinus(parser);
      while (parser.MatchOperator("==")
        || parser.MatchOperator(">") 
        || parser.MatchOperator("<")
        || parser.MatchOperator(">=")
        || parser.MatchOperator("<=")
        || parser.MatchOperator("!="))
      {
        string tk = parser.TokenText;
        parser.MoveNext();
        var right = ParsePlusMinus(parser);
        mexp = new MacroBinaryExpression(mexp, right, tk);
      }
      return mexp;
    }

    private MacroExpression ParsePlusMinus(MacroParser parser)
    {
      var mexp = ParseMulDiv(parser);
      while (parser.MatchOperator("+") || parser.MatchOperator("-"))
      {
        string tk = parser.TokenText;
        parser.MoveNext();
        var right = ParseMulDiv(parser);
        mexp = new MacroBinaryExpression(mexp, right, tk);
      }
      return mexp;
    }

    /// <summary>
    /// Here * and / are matched as delimiters, while + and - are matched as operators.
    /// </summary>
    private MacroExpression ParseMulDiv(MacroParser parser)
    {
      var mexp = ParseMemberAccess();
      while (parser.MatchDelimiter("*") || parser.MatchDelimiter("/"))
      {
        string tk = parser.TokenText;
        parser.MoveNext();
        var right = ParseMemberAccess();
        mexp = new MacroBinaryExpression(mexp, right, tk);
      }
      return mexp;
    }

    /// <summary>
    /// "a.b.c" nests two MacroFieldExpression nodes; a name followed by "(" is rejected as a method
    /// call.
    /// </summary>
    private MacroExpression ParseMemberAccess()
    {
      var mexp = ParseIndexer();
      while (parser.MatchDelimiter("."))
      {
        if (parser.MoveNext()!=TokenType.Ident) throw SyntaxErrorException.Create(parser, "Method or field name expected");
        var name = parser.TokenText;
        if (parser.MoveNext() == TokenType.Delimiter && parser.TokenText == "(")
          throw ParserException.Create(parser, "Method calls are not supported");
        mexp = new MacroFieldExpression(mexp, name);
      }
      return mexp;
    }

    /// <summary>
    /// Any exception raised inside, syntax errors included, is rewrapped as "cannot parse primary
    /// token"; a token fitting no branch reaches "unexpected token".
    /// </summary>
    private MacroExpression ParsePrimary()
    {
      try
      {
        MacroExpression mexp;
        if (parser.TokenType == TokenType.Integer)
        {
          mexp = new MacroConstant<int>(parser.IntegerValue);
          parser.MoveNext();
          return mexp;
        }
        if (parser.TokenType == TokenType.Double)
        {
          mexp = new MacroConstant<double>(parser.DoubleValue);
          parser.MoveNext();
          return mexp;
        }
        if (parser.TokenType == TokenType.String2)
        {
          mexp = new MacroConstant<string>(parser.TokenText);
          parser.MoveNext();
          return mexp;
        }
        if (parser.TokenType == TokenType.DateTime)
        {
          mexp = new MacroConstant<DateTime>(parser.CurrentToken.DateTime);
          parser.MoveNext();
          return mexp;
        }
        if (parser.TokenType == TokenType.TimeSpan)
        {
          mexp = new MacroConstant<TimeSpan>(parser.CurrentToken.TimeSpan);
          parser.MoveNext();
          return mexp;
        }
        if (parser.MatchDelimiter("("))
        {
          // "(" may open a lambda header such as "(x, y) =>"; a failed attempt puts its tokens
          // back, so the grouped-expression path still sees the "(".
          var args = TryParseLambdaExpressionArgs(parser);
          if (args != null)
            return ParseLambdaExpression(parser, args);
          parser.MoveNext();
          mexp = ParseAndOr();
          if (parser.TokenType != TokenType.Delimiter || parser.TokenText != ")") throw SyntaxErrorException.Create(parser, "missing closing brace");
          parser.MoveNext();
          return mexp;
        }
        if (parser.TokenType == TokenType.Ident)
        {
          // A bare identifier may start a one-parameter lambda, either "x => ..." or "int x =>
          // ...".
          var args = TryParseLambdaExpressionArgs(parser);
          if (args != null)
            return ParseLambdaExpression(parser, args);

          var name = parser.TokenText;
          // For a call, a definition parameter used as a function throws, a definition matching
          // both name and argument count is expanded inline, and anything else becomes a named
          // MacroFunctionExpression.
          if (parser.MoveNext() == TokenType.Delimiter && parser.TokenText == "(")
          {
            var parameters = ParseArgs(parser);
            var prm = context.LookupDefinitionParameter(name);
            if (prm != null)
              throw new NotImplementedException("Lambda parameters are not supported");
            else
            {
              var def = context.LookupDefinition(name, parameters.Count);
              if (def != null)
                return def.Expand(parameters);
              else return new MacroFunctionExpression(name, parameters);
            }
          }
          else
          {
            // A plain name resolves in this order: zero-argument definition (its body is
            // substituted), definition parameter, lambda parameter; otherwise an error that the
            // catch rewraps.
            MacroDefinition def = context.LookupDefinition(name, 0);
            if (def != null)
              mexp = def.Body;
            else
            {
              DefinitionParameter prm = context.LookupDefinitionParameter(name);
              if (prm != null)
                mexp = new MacroDefinitionParameterExpression(prm);
              else
              {
                MacroLambdaParameter lprm = context.LookupLambdaParameter(name);
                if (lprm != null)
                  mexp = new MacroParameterExpression<MacroLambdaParameter>(lprm);
                else
                  throw new Exception("Unknown identifier " + name);
              }
            }
            return mexp;
          }
        }
        // ParseSequence consumes the "{" itself.
        if (parser.MatchDelimiter("{")) 
          return ParseInlineArray();
      }
      catch (Exception ex)
      {
        throw SyntaxErrorException.Create(parser, "cannot parse primary token", ex);
      }
      throw SyntaxErrorException.Create(parser, "unexpected token");
    }

    /// <summary>
    /// "{1, 2 + 3}" gives a two-element array; elements are parsed at the +/- level, so comparisons
    /// or &amp;&amp; need parentheses.
    /// </summary>
    private MacroExpression ParseInlineArray()
    {
      var args = ParseSequence("}", false);
      return new MacroArrayExpression(args);
    }

    /// <summary>
    /// Only one bracket group follows a primary. "a[1, *]" becomes subarray(a, 1, unfold(length(a,
    /// k), i =&gt; i)), where k is the context's current index; the finally block clears the
    /// indexer state even on errors.
    /// </summary>
    private MacroExpression ParseIndexer()
    {
      var mexp = ParsePrimary();
      if (parser.MatchDelimiter("["))
      {
        context.BeginIndexer(mexp);
        try
        {
          var args = ParseSequence("]", true);
          args.Insert(0, mexp);
          return new MacroFunctionExpression("subarray", args);
        }
        finally
        {
          context.EndIndexer();
        }
      }
      return mexp;
    }

    /// <summary>
    /// The argument list, including "=&gt;", is already consumed; the body is parsed at the
    /// &amp;&amp;/|| level while the parameters are in scope.
    /// </summary>
    private MacroExpression ParseLambdaExpression(MacroParser parser, List<MacroLambdaParameter> args)
    {
      context.BeginAddingLambdaParameters();
      context.AddParameters(args);
      var body = ParseAndOr();
      var mexp = new MacroLambdaExpression(body, args);
      context.RemoveLambdaParameters();
      return mexp;
    }

    /// <summary>
    /// Entered on an identifier: "x" gives name x with an empty type, and "int x" gives type int
    /// and name x. Each consumed token is pushed so the caller can rewind.
    /// </summary>
    private MacroLambdaParameter TryParseParameterDeclaration(Stack<Token> tokens)
    {
      var name = parser.TokenText;
      var type = string.Empty;

      if (tokens != null)
        tokens.Push(parser.CurrentToken);

      // type + name
      if (parser.MoveNext() == TokenType.Ident)
      {
        type = name;
        name = parser.TokenText;
        if (tokens != null)
          tokens.Push(parser.CurrentToken);

        // read on
        parser.MoveNext();
      }

      return new MacroLambdaParameter(name, type);
    }

    /// <summary>
    /// Entered just after "("; reads comma-separated declarations up to ")" and consumes it, so
    /// "()" yields an empty list. It returns null when a declaration is followed by anything but
    /// "," or ")", or when the list starts with neither an identifier nor ")".
    /// </summary>
    private List<MacroLambdaParameter> TryParseParametersDeclaration(Stack<Token> tokens)
    {
      var lst = new List<MacroLambdaParameter>();
      
      if (parser.TokenType == TokenType.Ident)
      {
        while (parser.TokenType == TokenType.Ident)
        {
          var ldp = TryParseParameterDeclaration(tokens);
          if (ldp == null)
            break;
          lst.Add(ldp);

          if (parser.TokenType == TokenType.Delimiter)
          {
            if (parser.TokenText == ")")
              break;
            else if (parser.TokenText == ",")
            {
              if (tokens != null)
                tokens.Push(parser.CurrentToken);

              parser.MoveNext();
            }
            else
              return null;
          }
          else
            return null;
        }
      }
      else if (!parser.MatchDelimiter(")"))
      {
        return null;
      }

      if (tokens != null)
        tokens.Push(parser.CurrentToken);

      // read on
      parser.MoveNext();
      return lst;
    }

    /// <summary>
    /// For "(a + b)" the "(" and "a" are pushed, "+" is neither "," nor ")", so the header attempt
    /// fails. The stack is then popped, putting tokens back last-consumed first, and null is
    /// returned.
    /// </summary>
    private List<MacroLambdaParameter> TryParseLambdaExpressionArgs(MacroParser parser)
    {
      var tokens = new Stack<Token>();
      var lst = new List<MacroLambdaParameter>();
      if (parser.MatchDelimiter("("))
      {
        tokens.Push(parser.CurrentToken);
        parser.MoveNext();
        lst = TryParseParametersDeclaration(tokens);
        if (lst != null && parser.MatchOperator("=>")) 
        {
          parser.MoveNext();
          return lst;
        }
        else
        {
          while (tokens.Count > 0)
            parser.PutBack(tokens.Pop());
          return null;
        }
      }
      else if (parser.TokenType == TokenType.Ident)
      {
        var x = TryParseParameterDeclaration(tokens);
        if (x != null)
        {
          lst.Add(x);
          if (parser.TokenType == TokenType.Operator && parser.TokenText == "=>")
          {
            parser.MoveNext();
            return lst;
          }
        }
        while (tokens.Count > 0)
          parser.PutBack(tokens.Pop());
        return null;
      }
      // Neither "(" nor an identifier: nothing has been consumed.
      return null;
    }

    /// <summary>
    /// Consumes the opening token, then reads comma-separated elements up to the closing token and
    /// consumes it. "{}" gives an empty list, and "{1,}" is accepted because the closing check runs
    /// again after each comma. In indexer mode "*" stands for a whole dimension, and NextIndex
    /// advances the dimension after each comma.
    /// </summary>
    private List<MacroExpression> ParseSequence(string closing, bool isIndexer)
    {
      var lst = new List<MacroExpression>();
      parser.MoveNext();
      while (true)
      {
        if (parser.MatchDelimiter(closing))
          break;
        if (isIndexer && parser.MatchDelimiter("*"))
        {
          parser.MoveNext();
          var e = new MacroFunctionExpression("length",
            new MacroExpression[] { context.CurrentArray,
            new MacroConstant<int>(context.CurrentIndex) });
          // The identity lambda i => i is passed to unfold together with the current dimension's
          // length.
          var p = new MacroLambdaParameter("i", "int");
          var ix = new MacroLambdaExpression(
            new MacroParameterExpression<MacroLambdaParameter>(p), new[] { p });
          var lx = new MacroFunctionExpression("unfold", new MacroExpression[] { e, ix });
          lst.Add(lx);
        }
        else
          lst.Add(ParsePlusMinus(parser));
        if (parser.MatchDelimiter(closing))
          break;
        if (!parser.MatchDelimiter(","))
          throw SyntaxErrorException.Create(parser, "sequence has mistakes");
        parser.MoveNext();
        if (isIndexer)
          context.NextIndex();
      }
      parser.MoveNext();
      return lst;
    }

    /// <summary>
    /// Entered with "(" current; "f(1, 2)" gives two arguments, each parsed at the +/- level.
    /// </summary>
    private List<MacroExpression> ParseArgs(MacroParser parser)
    {
      return ParseSequence(")", false);
    }

    /// <summary>
    /// One context per instance; it lives across Precompile calls and holds every scope the parse
    /// methods push and pop.
    /// </summary>
    PrecompilerContext context = new PrecompilerContext();
  }
}
