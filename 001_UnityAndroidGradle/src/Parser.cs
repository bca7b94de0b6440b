/*
 * Turns build-script text into elements added under a given parent block, reading one character at
 * a time through a small state machine. ParseFile normalises line endings, wraps the text in a
 * StreamReader and calls ParseBlock. ParseBlock hands each character to the handler for the
 * current State. Handlers collect characters into NewText, move a finished line into CachedText,
 * and turn the cached line into a block, an inline 'if' block or a one-line element. Nested blocks
 * read from the same StreamReader with a fresh ParsingInfo, so a child consumes characters up to
 * its closing brace before the parent resumes. Blocks with no known type are kept as raw text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;

namespace Unity.Android.Gradle
{
    internal static class Parser
    {
        // States used when parsing the file.
        [Flags]
        enum State
        {
            /// <summary>
            /// Flags are only combined as a quote state plus EscapingString; ParseBlock throws on
            /// any other combination.
            /// </summary>
            None = 0,                   // Nothing special. Scanning the characters of an element.
            InsideDoubleQuotes = 1 << 0,
            InsideSingleQuotes = 1 << 1,
            /// <summary>
            /// ParseBlock leaves its loop as soon as this is set, so the caller continues right
            /// after the closing brace.
            /// </summary>
            BlockEnded = 1 << 2,        // End of block / file
            EscapingString = 1 << 3,    // Parsing a quote string with '\' as an escape character
            NewLine = 1 << 4,           // Reading whitespace at the front of the string whilst
            InlineComment = 1 << 5,     // Single line comment
            InsideMultiLineComment = 1 << 6,
            InsideMultiLineLiteral = 1 << 7
        };

        /// <summary>
        /// Each block being parsed gets its own instance over the same StreamReader. The read
        /// position is shared, while the text buffers, the state and the list of filled default
        /// properties belong to one block.
        /// </summary>
        class ParsingInfo
        {
            // Used when parsing an element. Each new character is added to this.
            public StringBuilder NewText;

            // Used when parsing a block. Last line that was parsed.
            public StringBuilder CachedText;

            // The block this element ParsingInfo belongs to.
            public BaseBlock ParentElement;

            // Contents of the file being parsed.
            public StreamReader ContentStream;

            // Current state of the parsing.
            public State State;

            // Used when checking for duplicate elements with Default behaviour.
            public List<BaseElement> ParsedDefaultElements;

            public ParsingInfo(BaseBlock parentElement, StreamReader contentStream)
            {
                this.NewText = new StringBuilder();
                this.CachedText = new StringBuilder();
                this.ParentElement = parentElement;
                this.ContentStream = contentStream;
                this.State = State.None;
                this.ParsedDefaultElements = new List<BaseElement>();
            }
        }

        /// <summary>
        /// Top-level elements are added to parentBlock. Parsing stops at the end of the text or at
        /// a '}' that has no matching opening brace.
        /// </summary>
        public static void ParseFile(string fileText, BaseBlock parentBlock)
        {
            StreamReader streamReader = GetFileContentStream(fileText);
            ParsingInfo parsingInfo = new ParsingInfo(parentBlock, streamReader);
            ParseBlock(parsingInfo);
        }

        static StreamReader GetFileContentStream(string fileText)
        {
            // We need to convert line endings to UNIX to make it compatible with STREAM and thus enabling us to parse template files.
            fileText = Regex.Replace(fileText, @"\r\n|\n\r|\n|\r", "\n");
            // Example: "a\r\nb\rc" becomes "a\nb\nc", so every handler only has to test for '\n'.
            byte[] byteArray = Encoding.UTF8.GetBytes(fileText);
            MemoryStream memoryStream = new MemoryStream(byteArray);
            return new StreamReader(memoryStream);
        }

        // Parses the portion of the file that is a new block and everything within it
        static void ParseBlock(ParsingInfo parsingInfo)
        {
            // A block body always starts in None, so the first character after '{' is read as the
            // start of an element.
            parsingInfo.State = State.None;

            // Used to ensure no duplicated elements are added as an element's dependency
            BaseElement previousElement = null;

            // One character per pass. Comment, literal, block and 'if' handlers may read more
            // characters from the stream themselves, so the loop resumes wherever they stopped.
            while (ReadNextChar(parsingInfo.ContentStream, out var character))
            {
                // Handlers return the element they created. Each non-empty one is linked to the
                // previous non-empty one through SetDependencyToPreviousElement, which records the
                // order of elements in the text.
                BaseElement newlyParsedElement = null;

                // This function returns the last element it added
                switch (parsingInfo.State)
                {
                    case State.None: newlyParsedElement = HandleCharStateNone(parsingInfo, character); break;
                    case State.InlineComment: newlyParsedElement = HandleCharStateInlineComment(parsingInfo, character); break;
                    // Escaping is only tracked inside quotes, so these are the only combined
                    // values the loop accepts.
                    case State.InsideDoubleQuotes:
                    case State.InsideDoubleQuotes | State.EscapingString: HandleCharInsideDoubleQuotes(parsingInfo, character); break;
                    case State.InsideSingleQuotes:
                    case State.InsideSingleQuotes | State.EscapingString: HandleCharInsideSingleQuotes(parsingInfo, character); break;
                    case State.InsideMultiLineComment: HandleCharInsideMultiLineComment(parsingInfo, character); break;
                    case State.InsideMultiLineLiteral: HandleCharInsideMultiLineLiteral(parsingInfo, character); break;
                    case State.NewLine: newlyParsedElement = HandleCharStateNewLine(parsingInfo, character); break;
                    default: throw new ArgumentException($"Unknown parsing state {parsingInfo.State}.");
                }

                // Depend on the previous element
                if (newlyParsedElement != null && !newlyParsedElement.IsEmpty() && (previousElement == null || !previousElement.IsEmpty()))
                    SetDependencyToPreviousElement(ref previousElement, newlyParsedElement);

                // A '}' handler has closed this block, and everything up to that brace has been
                // consumed.
                if (parsingInfo.State == State.BlockEnded)
                    break;

                // Handle end of text
                if (parsingInfo.ContentStream.EndOfStream && parsingInfo.NewText.Length > 0)
                {
                    // No '\n' will arrive to flush the last line, so the pending text is cached
                    // and built into an element here.
                    CacheNewText(parsingInfo);
                    HandleOneLineElement(parsingInfo);
                }
                else if (parsingInfo.ContentStream.EndOfStream && parsingInfo.State == State.NewLine && parsingInfo.CachedText.Length > 0)
                {
                    // The last line was cached by its '\n', but no later character triggered
                    // HandleOneLineElement, so it is built here.
                    HandleOneLineElement(parsingInfo);
                }
            }
        }

        /// <summary>
        /// Reads the rest of a block with no known type, up to its matching brace, and stores that
        /// text unparsed as the element's raw content.
        /// </summary>
        static void ParseCustomBlock(BaseElement element, ParsingInfo parsingInfo)
        {
            string raw = GetFullBlockText(parsingInfo.NewText, parsingInfo.ContentStream);
            element.SetRaw(raw);
        }

        /// <summary>
        /// Reads the body that follows an inline 'if (...)' header. Leading spaces and newlines are
        /// skipped. If the first other character is '{', the body is parsed as a normal block under
        /// the if block. Otherwise the rest of that line becomes the block's raw content; for
        /// example, in `if (a) x = 1` the raw content is `x = 1`.
        /// </summary>
        static void ParseIfBlock(BaseBlock block, ParsingInfo parsingInfo)
        {
            var sb = new StringBuilder();
            // Becomes true at the first character that is not a space or newline. From then on,
            // spaces are kept and a newline ends the body.
            var first = false;
            while (ReadNextChar(parsingInfo.ContentStream, out var c))
            {
                if (!first)
                {
                    if (c.Equals('\n') || c.Equals(' '))
                        continue;

                    if (c.Equals('{'))
                    {
                        // Multi line 'if' statement.
                        ParseBlock(parsingInfo);
                        // The nested ParseBlock has consumed everything up to the closing '}', so
                        // no raw text is set.
                        return;
                    }
                }

                first = true;

                // Reached end of this 'if' statement text.
                if (c.Equals('\n'))
                    break;

                sb.Append(c);
            }

            // Something is wrong, we did not find the body of the 'if' statement.
            if (string.IsNullOrWhiteSpace(sb.ToString()))
                throw new FormatException("Unexpected end-of-file when expected body for 'if' block.");

            block.SetRaw(sb.ToString());
        }

        // State when we are expecting an element we need to parse
        static BaseElement HandleCharStateNone(ParsingInfo parsingInfo, char c)
        {
            BaseElement result = null;
            switch (c)
            {
                // '{' ends a block header. The text so far is cached as the block name, and
                // HandleBlock parses the whole nested block before returning.
                case '{':
                    CacheNewText(parsingInfo);
                    result = HandleBlock(parsingInfo);
                    break;
                // '}' closes the current block. Text on the same line before it, such as `minSdk
                // 21}`, is turned into an element first.
                case '}':
                    if (parsingInfo.NewText.Length > 0)
                    {
                        CacheNewText(parsingInfo);
                        result = HandleOneLineElement(parsingInfo);
                    }
                    parsingInfo.State = State.BlockEnded;
                    break;
                // The quote handlers take over until the matching quote, so braces and slashes
                // inside strings stay plain text.
                case '"':
                    parsingInfo.State = State.InsideDoubleQuotes;
                    parsingInfo.NewText.Append(c);
                    break;
                case '\'':
                    parsingInfo.State = State.InsideSingleQuotes;
                    parsingInfo.NewText.Append(c);
                    break;
                // The '/' is kept, and the next character decides between a comment, a literal and
                // ordinary text.
                case '/':
                    parsingInfo.NewText.Append(c);
                    HandlePossibleCommentOrLiteral(parsingInfo);
                    break;
                // A newline caches the line without building it yet. The NewLine state waits for
                // the next meaningful character, so a '{' on the following line still uses this
                // line as the block name.
                case '\n':
                    CacheNewText(parsingInfo);
                    parsingInfo.State = State.NewLine;
                    break;
                // A ')' may close an inline 'if (...)' header. When it does not, HandleIfBlock
                // returns null and the text stays in NewText.
                case ')':
                    parsingInfo.NewText.Append(c);
                    result = HandleIfBlock(parsingInfo);
                    break;
                default:
                    parsingInfo.NewText.Append(c);
                    break;
            }
            return result;
        }

        // Reading the whitespace at the from of a string looking for a new block opening or closing
        static BaseElement HandleCharStateNewLine(ParsingInfo parsingInfo, char c)
        {
            BaseElement result = null;
            switch (c)
            {
                // A '{' at the start of a line takes the previously cached line as the block name.
                case '{':
                    parsingInfo.State = State.None;
                    return HandleBlock(parsingInfo);
                case '}':
                    // A pending cached line is built into an element before '}' closes the block.
                    if (parsingInfo.CachedText.Length > 0)
                        result = HandleOneLineElement(parsingInfo);
                    parsingInfo.State = State.BlockEnded;
                    break;
                case '/':
                    // The cached line is built into an element before the comment text starts
                    // collecting in NewText.
                    if (parsingInfo.CachedText.Length > 0)
                        result = HandleOneLineElement(parsingInfo);
                    parsingInfo.NewText.Append(c);
                    HandlePossibleCommentOrLiteral(parsingInfo);
                    break;
                // Blank lines are skipped and the cached line stays pending.
                case '\n': break;
                // Indentation is collected into NewText; block names and element content are
                // trimmed later.
                case ' ':
                    parsingInfo.NewText.Append(c);
                    break;
                default:
                    // Any other character starts a new element, so the cached line can no longer
                    // be a block header and is built as a one-line element first.
                    parsingInfo.State = State.None;
                    if (parsingInfo.CachedText.Length > 0)
                        result = HandleOneLineElement(parsingInfo);
                    parsingInfo.NewText.Append(c);
                    return result;
            }
            return result;
        }

        // State for reading a comment line
        static BaseElement HandleCharStateInlineComment(ParsingInfo parsingInfo, char c)
        {
            BaseElement result = null;
            switch (c)
            {
                // The whole line, including any code before the '//', becomes one element when the
                // line ends. Parsing then returns to None rather than NewLine.
                case '\n':
                    CacheNewText(parsingInfo);
                    result = HandleOneLineElement(parsingInfo);
                    parsingInfo.State = State.None;
                    break;
                default: parsingInfo.NewText.Append(c); break;
            }
            return result;
        }

        // State for reading a string
        static void HandleCharInsideDoubleQuotes(ParsingInfo parsingInfo, char c)
        {
            switch (c)
            {
                // An unescaped quote ends the string. An escaped one, as in "a\"b", only clears
                // the escape flag.
                case '"':
                    if ((parsingInfo.State & State.EscapingString) == 0)
                        parsingInfo.State = State.None;

                    parsingInfo.State &= ~State.EscapingString;
                    parsingInfo.NewText.Append(c);
                    break;
                case '\\':
                    // XOR toggles the flag, so a doubled backslash cancels itself and a quote
                    // right after it closes the string.
                    parsingInfo.State ^= State.EscapingString;
                    parsingInfo.NewText.Append(c);
                    break;
                case '\n':
                    // Strings must end on their own line; a newline inside one makes the whole
                    // parse throw.
                    throw new FormatException("Invalid character (new-line) in string when parsing file");
                default:
                    // Any other character ends an escape sequence.
                    parsingInfo.State &= ~State.EscapingString;
                    parsingInfo.NewText.Append(c);
                    break;
            }
        }

        // State for reading a string
        static void HandleCharInsideSingleQuotes(ParsingInfo parsingInfo, char c)
        {
            // Same rules as the double-quote handler, with single quotes as delimiters.
            switch (c)
            {
                case '\'':
                    if ((parsingInfo.State & State.EscapingString) == 0)
                        parsingInfo.State = State.None;

                    parsingInfo.State &= ~State.EscapingString;
                    parsingInfo.NewText.Append(c);
                    break;
                case '\\':
                    parsingInfo.State ^= State.EscapingString;
                    parsingInfo.NewText.Append(c);
                    break;
                case '\n':
                    throw new FormatException("Invalid character (new-line) in string when parsing file");
                default:
                    parsingInfo.State &= ~State.EscapingString;
                    parsingInfo.NewText.Append(c);
                    break;
            }
        }

        // State for reading a multiline comment
        static void HandleCharInsideMultiLineComment(ParsingInfo parsingInfo, char c)
        {
            switch (c)
            {
                case '*':
                    parsingInfo.NewText.Append(c);
                    // The character after '*' is read directly from the stream. The comment ends
                    // when that character is '/', and both characters are kept in NewText.
                    if (ReadNextChar(parsingInfo.ContentStream, out var newChar))
                    {
                        parsingInfo.NewText.Append(newChar);
                        if (newChar.Equals('/'))
                            parsingInfo.State = State.None;
                    }
                    break;
                default:
                    parsingInfo.NewText.Append(c);
                    break;
            }
        }

        // State for reading a multiline literal
        static void HandleCharInsideMultiLineLiteral(ParsingInfo parsingInfo, char c)
        {
            switch (c)
            {
                // A literal runs to the next '/', which is kept in its text.
                case '/':
                    parsingInfo.NewText.Append(c);
                    parsingInfo.State = State.None;
                    break;
                default:
                    parsingInfo.NewText.Append(c);
                    break;
            }
        }

        // Attempting to check if the next character indicates it is a comment or a multiline literal
        static void HandlePossibleCommentOrLiteral(ParsingInfo parsingInfo)
        {
            // At the end of the stream the lone '/' stays as ordinary text.
            if (!ReadNextChar(parsingInfo.ContentStream, out var newChar))
                return;

            // newText holds the text before the look-ahead character, ending in the '/'.
            string newText = parsingInfo.NewText.ToString();
            parsingInfo.NewText.Append(newChar);
            if (newChar.Equals('*'))
            {
                parsingInfo.State = State.InsideMultiLineComment;
            }
            else if (newChar.Equals('/'))
            {
                parsingInfo.State = State.InlineComment;
            }
            else if (newText.Trim().Length == 1 || newText.EndsWith("./"))
                parsingInfo.State = State.InsideMultiLineLiteral;
        }

        /// <summary>
        /// Finds or creates the block named by the cached line, then parses its body. Candidates
        /// are tried in order: a default block of the parent, a custom block the parent supports, a
        /// block from ElementFactory, and finally a plain Block whose body is kept as raw text. A
        /// candidate that is null or not empty is passed over.
        /// </summary>
        static BaseElement HandleBlock(ParsingInfo parentParsingInfo)
        {
            // Example: a cached "    android " gives the name "android".
            string name = parentParsingInfo.CachedText.ToString();
            name = name.Trim();

            // See if we know this element yet
            BaseBlock newBlock = parentParsingInfo.ParentElement.GetDefaultBlock(name);
            // Check if the element is disallowing default duplications
            if (newBlock == null || !newBlock.IsEmpty())
                newBlock = parentParsingInfo.ParentElement.AddCustomBlockIfSupported(name);

            if (newBlock == null || !newBlock.IsEmpty())
            {
                newBlock = ElementFactory.GetBlockByName(name);
                if (newBlock != null)
                    parentParsingInfo.ParentElement.AddElement(newBlock);
            }
            ParsingInfo blockParsingInfo;
            if (newBlock == null || !newBlock.IsEmpty())
            {
                // Unknown block, keep its whole text as raw content
                newBlock = new Block(name);
                parentParsingInfo.ParentElement.AddElement(newBlock);
                // Only this ParsingInfo's NewText and stream are used, so the parent's buffers are
                // left as they are.
                blockParsingInfo = new ParsingInfo(parentParsingInfo.ParentElement, parentParsingInfo.ContentStream);
                ParseCustomBlock(newBlock, blockParsingInfo);
            }
            else
            {
                // A known block is parsed recursively with itself as parent, and that call returns
                // after the matching '}'.
                blockParsingInfo = new ParsingInfo(newBlock, parentParsingInfo.ContentStream);
                ParseBlock(blockParsingInfo);
            }
            // NewText is empty or holds only indentation here. Replacing CachedText with it keeps
            // the header line from later being built as an element.
            CacheNewText(parentParsingInfo);
            return newBlock;
        }

        /// <summary>
        /// Builds the last cached line into an element. A blank line gives null, which ParseBlock
        /// skips when ordering elements.
        /// </summary>
        static BaseElement HandleOneLineElement(ParsingInfo parsingInfo)
        {
            string content = parsingInfo.CachedText.ToString();
            if (string.IsNullOrWhiteSpace(content))
                return null;

            return SetElementWithContent(parsingInfo, content);
        }

        /// <summary>
        /// Called at every ')' in the None state. It succeeds only when the trimmed text so far
        /// contains 'if' followed by whitespace and its parentheses balance. Example: `if (a
        /// &amp;&amp; (b))` succeeds at its last ')'. The header then becomes the name of a new
        /// Block, and ParseIfBlock reads the body.
        /// </summary>
        static BaseBlock HandleIfBlock(ParsingInfo parentParsingInfo)
        {
            // If this is an 'if' case.
            // Block must be closed on the same line as the 'if' statement.
            var ifExpression = new Regex(@"if\s(.+)");
            var text = parentParsingInfo.NewText.ToString().Trim();
            var match = ifExpression.Match(text);
            if (match.Success && BlockEnclosed(text))
            {
                // Clears NewText so the header is not parsed again as a one-line element.
                CacheNewText(parentParsingInfo);

                var ifBlock = new Block(text);
                parentParsingInfo.ParentElement.AddElement(ifBlock);

                // The if body shares the stream. A single-line body's ending newline is consumed
                // there, so the parent resumes on the next line.
                var ifParsingInfo = new ParsingInfo(ifBlock, parentParsingInfo.ContentStream);
                ParseIfBlock(ifBlock, ifParsingInfo);

                // Resets CachedText to the now empty NewText, so the header line is never built
                // into an element.
                CacheNewText(parentParsingInfo);

                return ifBlock;
            }

            return null;
        }

        /// <summary>
        /// Makes element depend on previousElement, unless previousElement already lists element as
        /// a dependency (which would link them both ways). It then advances previousElement. When
        /// the same element is returned twice in a row, previousElement is left unchanged.
        /// </summary>
        static void SetDependencyToPreviousElement(ref BaseElement previousElement, BaseElement element)
        {
            if (previousElement != null && element != null && element != previousElement)
            {
                if (!previousElement.GetElementDependenciesIDs().Contains(element.GetID()))
                    element.AddElementDependency(previousElement);
                previousElement = element;
            }
            else if (previousElement == null && element != null)
            {
                previousElement = element;
            }
        }

        /// <summary>
        /// Counts parentheses outside quotes and comments and returns true when they balance.
        /// Example: `if (a(b))` counts 1, 2, 1, 0 and returns true, while `if (a(b)` ends at 1 and
        /// returns false, so the caller keeps reading.
        /// </summary>
        static bool BlockEnclosed(string text)
        {
            State state = State.None;
            int bodyCount = 0;
            bool suspectingComment = false;
            bool suspectingEndComment = false;

            foreach (var c in text)
            {
                if (suspectingComment)
                {
                    if (c == '/')
                    {
                        suspectingComment = false;
                        state = State.InlineComment;
                    }
                    else if (c == '*')
                    {
                        suspectingComment = false;
                        state = State.InsideMultiLineComment;
                    }
                    else
                    {
                        state = State.InsideMultiLineLiteral;
                    }
                }
                else
                {
                    if (state == State.None)
                    {
                        if (c == '"')
                            state = State.InsideDoubleQuotes;

                        if (c == '\'')
                            state = State.InsideSingleQuotes;
                        else if (c == '(')
                            ++bodyCount;
                        else if (c == ')')
                            --bodyCount;
                        else if (c == '/')
                            suspectingComment = true;
                    }
                    else if (state == State.InsideDoubleQuotes)
                    {
                        if (c == '"')
                            state = State.None;
                    }

                    else if (state == State.InsideSingleQuotes)
                    {
                        if (c == '\'')
                            state = State.None;
                    }
                    else if (state == State.InlineComment)
                    {
                        if (c == '\n')
                            state = State.None;
                    }
                    else if (state == State.InsideMultiLineComment)
                    {
                        if (c == '*')
                            suspectingEndComment = true;
                        else if (c == '/' && suspectingEndComment)
                            state = State.None;
                        if (c != '*')
                            suspectingEndComment = false;
                    }
                    else if (state == State.InsideMultiLineLiteral)
                    {
                        if (c == '/' && suspectingEndComment)
                            state = State.None;
                    }
                }

                // Checked after every character, so the exception comes at the first ')' without a
                // matching '('.
                if (bodyCount < 0) throw new FormatException("Closing parentheses doesn't match opening.");
            }

            return bodyCount == 0;
        }

        /// <summary>
        /// Reads from just after an opening '{' to its matching '}', counting braces outside quoted
        /// strings. Every character except that final '}' is appended to blockText. Newlines before
        /// the first other character are dropped. Returns null if the stream ends first.
        /// </summary>
        static string GetFullBlockText(StringBuilder blockText, StreamReader contentStream)
        {
            bool firstMeaningfulCharacterEncountered = false;
            State state = State.None;
            // Starts at 1 because the caller has already consumed the opening '{'.
            int bodyCount = 1;
            while (ReadNextChar(contentStream, out var character))
            {
                // Ignore new-lines before the first meaningful character
                if (!firstMeaningfulCharacterEncountered && character == '\n')
                    continue;

                firstMeaningfulCharacterEncountered = true;

                switch (state)
                {
                    case State.InsideDoubleQuotes:
                    case State.InsideDoubleQuotes | State.EscapingString:
                        switch (character)
                        {
                            case '\\':
                                state ^= State.EscapingString;
                                break;
                            case '"':
                                if ((state & State.EscapingString) != 0)
                                    state &= ~State.EscapingString;
                                else
                                    state = State.None;
                                break;
                            default:
                                state &= ~State.EscapingString; // Remove EscapingString if any
                                break;
                        }
                        break;

                    case State.InsideSingleQuotes:
                    case State.InsideSingleQuotes | State.EscapingString:
                        switch (character)
                        {
                            case '\\':
                                state ^= State.EscapingString;
                                break;
                            case '\'':
                                if ((state & State.EscapingString) != 0)
                                    state &= ~State.EscapingString;
                                else
                                    state = State.None;
                                break;
                            default:
                                state &= ~State.EscapingString;
                                break;
                        }
                        break;

                    case State.None:
                        switch (character)
                        {
                            case '"': state = State.InsideDoubleQuotes; break;
                            case '\'': state = State.InsideSingleQuotes; break;
                            case '{': ++bodyCount; break;
                            case '}': --bodyCount; break;
                        }
                        break;
                }

                if (bodyCount > 0)
                    blockText.Append(character);

                if (bodyCount < 0)
                    throw new FormatException("Closing block brackets doesn't match opening.");

                // The body is dedented by the indentation of its first non-blank line. Each line
                // loses at most that many leading spaces. Example: with lines "    x 1", "      y
                // 2" and "  z", the indentation is 4, giving "x 1", "  y 2" and "z". Tabs are not
                // counted.
                if (bodyCount == 0)
                {
                    // We got the full block as string and now need to handle white-space indentation and new-lines.
                    string fullBlock = blockText.ToString();
                    string[] lines = fullBlock.Split('\n', StringSplitOptions.None);
                    string firstLine = lines.FirstOrDefault(bl => !string.IsNullOrWhiteSpace(bl));

                    // A body that is only whitespace is returned as read.
                    if (firstLine == null)
                        return fullBlock;

                    int firstLineIndentation = 0;
                    // firstLine is not blank, so this loop stops at a non-space character before
                    // the end of the line.
                    for (;firstLine[firstLineIndentation] == ' ';firstLineIndentation++) {}
                    
                    lines = lines.Select(bl => {
                        int count = 0;
                        for (int i = 0; i < firstLineIndentation; i++) {
                            if (bl.Length > i && bl[i].Equals(' ')) {
                                count++;
                                continue;
                            }
                            break;
                        }
                        return bl.Substring(count);
                    }).ToArray();

                    return string.Join('\n', lines);
                }
            }

            // Reached only when the stream ends before bodyCount returns to zero.
            return null;
        }

        // Set the content of the element given the content
        static BaseElement SetElementWithContent(ParsingInfo parsingInfo, string content)
        {
            BaseBlock parent = parsingInfo.ParentElement;
            content = content.Trim();
            BaseElement customElement = parent.SetCustomElementIfSupported(content);
            if (customElement != null)
                return customElement;

            AssignType assignType = AssignType.None;

            // Get the first space and hope this isn't a string
            int splitIndex = content.IndexOf(' ');

            // Fallback for: someCount=5
            if (splitIndex == -1)
                splitIndex = content.IndexOf('=');

            // If we have no space, or most likely an assignment, this is an element without properties
            if (splitIndex == -1)
            {
                Element element = new Element(content);
                parent.AddElement(element);
                return element;
            }

            // The assigner is the first word
            string assigner = content.Substring(0, splitIndex);

            // The assign
            string assign = content.Substring(splitIndex, content.Length - splitIndex).Trim();

            // Get the type of assignment so we set this accordingly
            if (assign.StartsWith('='))
                assignType = AssignType.Equals;
            if (assign.StartsWith(':'))
                assignType = AssignType.Column;

            // Remove the '=', ':' etc...
            if (assignType != AssignType.None)
                assign = assign.Substring(1).Trim();

            // See if we know this element yet
            BaseElement property = parent.GetDefaultProperty(assigner);

            // Check if the element is disallowing default duplications
            if (property != null && parsingInfo.ParsedDefaultElements.Contains(property))
                property = null;

            if (property == null)
            {
                // A custom property is returned directly and is not recorded in
                // ParsedDefaultElements.
                property = parent.SetCustomPropertyIfSupported(assigner, assign);
                if (property != null)
                    return property;
            }

            // If we do know this property, add it and parse it
            if (property != null)
            {
                // Recorded so that a second line with the same name in this block does not
                // overwrite the value.
                parsingInfo.ParsedDefaultElements.Add(property);
                Type type = property.GetType();
                // Any generic subclass of BaseProperty takes the value as raw text, without
                // conversion.
                if (type.IsGenericType && type.IsSubclassOf(typeof(BaseProperty)))
                {
                    ((BaseProperty)property).SetRaw(assign, assignType);
                    return property;
                }

                switch (property)
                {
                    case PropertyBoolean p:
                    {
                        // A value that parses, such as `true`, is stored typed; anything else,
                        // such as a variable name, is kept raw.
                        if (bool.TryParse(assign, out var value))
                            p.Set(value, assignType);
                        else
                            p.SetRaw(assign, assignType);
                        return p;
                    }
                    case PropertyUnsignedInteger p:
                    {
                        // Negative numbers and expressions such as `20 + 1` fail uint.TryParse and
                        // are kept raw.
                        if (uint.TryParse(assign, out var value))
                            p.Set(value, assignType);
                        else
                            p.SetRaw(assign, assignType);
                        return p;
                    }
                    case PropertyString p:
                        // A value counts as a plain string only if it starts and ends with the
                        // same quote character; those quotes are trimmed off. Example: 'abc' gives
                        // abc, while 'a' + b is kept raw.
                        if (assign.StartsWith('\'') && assign.EndsWith('\''))
                        {
                            assign = assign.Trim('\'');
                            p.Set(assign, assignType);
                        }
                        else if (assign.StartsWith('"') && assign.EndsWith('"'))
                        {
                            assign = assign.Trim('"');
                            p.Set(assign, assignType);
                        }
                        else
                        {
                            p.SetRaw(assign, assignType);
                        }
                        return p;
                    case PropertyStringArray p:
                    {
                        bool simpleCase = true;
                        // The list is stored value by value only when every comma-separated item
                        // is quoted. Example: 'a', "b" is stored as a,b. Otherwise the original
                        // text is kept raw.
                        string[] values = assign.Split(',', StringSplitOptions.None);
                        for (int i = 0; i < values.Length; ++i)
                        {
                            string value = values[i].Trim();
                            if (value.StartsWith('\'') && value.EndsWith('\''))
                                values[i] = value.Trim('\'');
                            else if (value.StartsWith('"') && value.EndsWith('"'))
                                values[i] = value.Trim('"');
                            else
                                simpleCase = false;
                        }

                        if (!simpleCase)
                            p.SetRaw(assign, assignType);
                        else
                            p.SetValueFromString(string.Join(",", values), assignType);
                        return p;
                    }
                    default:
                        // Any other default property type makes the parse throw.
                        throw new ArgumentException("Unhandled Property type while parsing gradle template.");
                }
            }

            // We do not know this property, so we treat it as a element with additional contents
            Element newElement = new Element(content);
            parent.AddElement(newElement);
            return newElement;
        }

        // Reads the next character of a string / file
        static bool ReadNextChar(StreamReader contentStream, out char character)
        {
            // StreamReader.Read returns -1 at the end of the stream; the out character is then
            // '\0' and must be ignored.
            int next = contentStream.Read();
            if (next != -1)
            {
                character = Convert.ToChar(next);
                return true;
            }
            character = '\0';
            return false;
        }

        // Adds the string we have collected so far in our parsing to an object we can look back on
        static void CacheNewText(ParsingInfo parsingInfo)
        {
            // CachedText is replaced by a new builder and NewText is emptied, so only the most
            // recent line is ever cached.
            parsingInfo.CachedText = new StringBuilder(parsingInfo.NewText.Length);
            parsingInfo.CachedText.Append(parsingInfo.NewText);
            parsingInfo.NewText.Clear();
        }
    }
}
