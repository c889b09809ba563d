namespace Dart.Parsing 
{
    using System.Collections.Generic;

    public abstract class ParserInput
    {
        private Stack<int> putback = new Stack<int>();

        public int GetChar()
        {
            if (putback.Count > 0) return putback.Pop();
            else return ReadChar();
        }

        public void PutBack(char ch)
        {
            putback.Push(ch);
        }

        protected abstract int ReadChar();
    }
}
