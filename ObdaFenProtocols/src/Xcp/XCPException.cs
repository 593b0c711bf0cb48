namespace ObdaFen.Protocols.Xcp
{
    using System;

    /// <summary>
    /// Exception specific to the XCP library.
    /// </summary>
    public class XCPException : System.Exception
    {
        #region PRIVATE Attributes --

        /// <summary>
        /// All three details are optional; null means the exception carries no such detail.
        /// </summary>
        private ASAP2_KEYWORDS? mKeyword;
        private A2ML_KEYWORDS? mA2MLKeyword;
        private string mFunctionReference;
        #endregion


        #region PUBLIC Properties --

        /// <summary>
        /// Gets or sets the ASAP2 keyword involved with the exception.
        /// </summary>
        public ASAP2_KEYWORDS? ASAP2Keyword
        {
            get { return mKeyword; }
            set { mKeyword = value; }
        }
        
        
        /// <summary>
        /// Gets or sets the A2ML keyword involved with the exception.
        /// </summary>
        public A2ML_KEYWORDS? A2MLKeyword
        {
            get { return mA2MLKeyword; }
            set { mA2MLKeyword = value; }
        }


        /// <summary>
        /// Gets or sets a static function reference that details where the exception came from.
        /// </summary>
        public string FunctionReference
        {
            get { return mFunctionReference; }
            set { mFunctionReference = value; }
        }
        
        
        /// <summary>
        /// Gets a value indicating whether this exception has an ASAP2 keyword.
        /// </summary>
        public bool HasKeyword
        {
            // This checks only the ASAP2 keyword, so an exception carrying just an A2ML keyword
            // reports false.
            get { return mKeyword.HasValue; }
        }


        /// <summary>
        /// Gets a value indicating whether this exception has a function reference.
        /// </summary>
        public bool HasFunctionReference
        {
            // An empty string counts as having no function reference.
            get { return !string.IsNullOrEmpty(mFunctionReference); }
        }        
        #endregion


        #region CTORs --

        #region With And Without Message

        /// <summary>
        /// Creates a new instance of the <see cref="XCPException"/> class.
        /// </summary>
        public XCPException()
        {
            // The three fields would start as null anyway; every base constructor repeats this
            // reset.
            mKeyword = null;
            mFunctionReference = null;
            mA2MLKeyword = null;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="XCPException"/> class.
        /// </summary>
        /// <param name="message">A message describing the exception.</param>
        public XCPException(string message) : base(message)
        {
            mKeyword = null;
            mFunctionReference = null;
            mA2MLKeyword = null;
        }


        /// <summary>
        /// Creates a new instance of the <see cref="XCPException"/> class.
        /// </summary>
        /// <param name="message">A message describing the exception.</param>
        /// <param name="innerException">The inner exception.</param>
        public XCPException(string message, Exception innerException)
            : base(message, innerException)
        {
            mKeyword = null;
            mFunctionReference = null;
            mA2MLKeyword = null;
        }
        #endregion


        #region With Additional Keywords

        /// <summary>
        /// Creates a new instance of the <see cref="XCPException"/> class.
        /// </summary>
        /// <param name="message">A message describing the exception.</param>
        /// <param name="keyword">The ASAP2 keyword related to this exception.</param>
        public XCPException(string message, ASAP2_KEYWORDS keyword) :
            this(message)
        {
            // The chained constructor runs first and clears the fields, so the keyword set here is
            // not overwritten.
            mKeyword = keyword;
        }


        /// <summary>
        /// Creates a new instance of the <see cref="XCPException"/> class.
        /// </summary>
        /// <param name="message">A message describing the exception.</param>
        /// <param name="functionRef">The static function reference of the exception.</param>
        public XCPException(string message, string functionRef) :
            this(message)
        {
            mFunctionReference = functionRef;
        }


        /// <summary>
        /// Creates a new instance of the <see cref="XCPException"/> class.
        /// </summary>
        /// <param name="message">A message describing the exception.</param>
        /// <param name="keyword">The ASAP2 keyword related to this exception.</param>
        /// <param name="functionRef">The static function reference of the exception.</param>
        public XCPException(string message, ASAP2_KEYWORDS keyword, string functionRef) :
            this(message, keyword)
        {
            // Message and ASAP2 keyword are set by the chained constructor before the function
            // reference is added.
            mFunctionReference = functionRef;
        }


        /// <summary>
        /// Creates a new instance of the <see cref="XCPException"/> class.
        /// </summary>
        /// <param name="message">A message describing the exception.</param>
        /// <param name="keyword">The A2ML keyword related to this exception.</param>
        /// <param name="functionRef">The static function reference of the exception.</param>
        public XCPException(string message, A2ML_KEYWORDS keyword, string functionRef) :
            this(message, functionRef)
        {
            // This chains through the function-reference constructor. No constructor sets both an
            // ASAP2 and an A2ML keyword; that needs the property setters.
            mA2MLKeyword = keyword;
        }
        #endregion

        #endregion
    }
}
