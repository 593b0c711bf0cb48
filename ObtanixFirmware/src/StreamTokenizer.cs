using System;
using System.IO;
using System.Text;

namespace Obtanix.Firmware
{
    /// <summary>
    /// The StreamTokenizer is used to read certain kinds of text from a file. This tokenizer
    /// is setup to read whitespace and ignore it. StreamTokenizer tokenizes a line at a time
    /// where a line is ended when a whitespace '\n' character is encountered.
    /// </summary>
    public class StreamTokenizer
    {
        private StreamReader _streamReader;

        /// <summary>
        /// Used as the upper-limit first-time capacity for StringBuilder objects.
        /// </summary>
        private const int STRING_BUILDER_CAPACITY = 25;

        /// <summary>
        /// Character array containing what this StreamTokenizer should consider whitespace.
        /// It can be adjusted through the WhitespaceChars property to fit any tokenizing needs.
        /// </summary>
        private char[] _whitespaceChars = new[] { ' ', '\n', '\r' };

        /// <summary>
        /// Initializes a new instance of the StreamTokenizer class. This constructor takes
        /// a stream which contains the text to be tokenized one line at a time.
        /// </summary>
        /// <param name="stream">A stream which contains ASCII text.</param>
        public StreamTokenizer(Stream stream)
        {
            // Reads through a buffered stream and the reader's default encoding. The reader owns
            // nothing beyond this object and is never closed here.
            _streamReader = new StreamReader(new BufferedStream(stream));
        }

        /// <summary>
        /// Property for getting and setting the current whitespace characters being used
        /// for tokenizing to the stream.
        /// </summary>
        public Char[] WhitespaceChars
        {
            get { return _whitespaceChars; }
            set { _whitespaceChars = value; }
        }

        /// <summary>
        /// Determines whether the given character is considered a whitespace character.
        /// </summary>
        /// <param name="character">Given (integer) character from the data stream.</param>
        /// <returns>
        /// Returns whether the given character is considered a whitespace character.
        /// </returns>
        private Boolean IsWhitespaceChar(int character)
        {
            bool isWhitespace = false;

            foreach (char whitespaceChar in _whitespaceChars)
            {
                isWhitespace = isWhitespace || (character == whitespaceChar);
            }

            return isWhitespace;
        }

        /// <summary>
        /// Returns the next string token in the stream. If a string token is not found then
        /// this method will return String.Empty.
        /// </summary>
        /// <returns>returns the next string token in the stream or returns an empty string.</returns>
        public string ReadNextToken()
        {
            var token = new StringBuilder(STRING_BUILDER_CAPACITY);

            while (_streamReader.Peek() >= 0)
            {
                var nextCharacter = _streamReader.Read();
                if (IsWhitespaceChar(nextCharacter))
                {
                    // The character is whitespace, so all chars up to the current one should
                    // be token. Slurp up any consecutive whitespace like spaces.
                    while (IsWhitespaceChar(_streamReader.Peek()))
                    {
                        nextCharacter = _streamReader.Read();
                    }
                    
                    // We read off all of the intermediate whitespace, so return the token
                    break;                                       
                }
                
                // Found a character that isn't whitespace, so add it to the token.
                token.Append((char)nextCharacter);
            }

            // Return token.ToString(), whether it be the next token read or empty.
            return token.ToString();
        }
    }
}
