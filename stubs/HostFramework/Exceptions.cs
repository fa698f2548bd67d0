// Stand-in for the host application's framework: the exceptions that the data tiers throw.
using System;

namespace Topos.ToposExceptions
{
    public class BSTierException : Exception
    {
        public BSTierException(string message) : base(message) { }

        public BSTierException(string message, Exception inner) : base(message, inner) { }

        public BSTierException(string message, string userAction, Exception inner) : base(message, inner) { }
    }
}

namespace Topos.TPDataTier
{
    public class DataTierException : Exception
    {
        public DataTierException(string message) : base(message) { }

        public DataTierException(string message, Exception inner) : base(message, inner) { }
    }
}
