using System;

namespace Mompt{
	class MoMPtException : Exception{
		public MoMPtException(string message) : base(message){ }
	}//class;
}//namespace;
