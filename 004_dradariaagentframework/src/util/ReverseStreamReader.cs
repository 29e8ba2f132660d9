/*
 * Reads a seekable stream from its last byte toward its first, returning bytes, lines or the whole
 * text in reverse order. The constructor seeks to the final byte. Each Read takes one byte
 * straight from BaseStream, then moves the stream and _position back so the next call gets the
 * byte before it. ReadLine collects bytes back to a '\n' and reverses them. ReadToEnd joins those
 * lines, last line first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace dradaria.agent.framework.util
{
    public class ReverseStreamReader : StreamReader
    {
        /// <summary>
        /// Index of the next byte to read; -1 means the start has been passed and reads return -1.
        /// </summary>
        protected long _position;

        public ReverseStreamReader(Stream stream)
                  : base(stream)
        {
            // On an empty stream this seek lands before the start, which the stream rejects.
            this.BaseStream.Seek(-1, SeekOrigin.End);
            _position = BaseStream.Position;
        }

        private void DecrementPosition()
        {
            if (_position > -1)
            {
                _position--;

                // ReadByte moved one byte forward, so stepping back two lands on the previous
                // byte; for "ab", reading 'b' leaves the stream at 2 and the seek moves it to 0.
                // After byte 0 is read the stream is at 1, so it steps back only one, and
                // _position reaches -1.
                if (BaseStream.Position > 1)
                {
                    BaseStream.Seek(-2, SeekOrigin.Current);
                }
                else if (BaseStream.Position == 1)
                {
                    BaseStream.Seek(-1, SeekOrigin.Current);
                }
            }
        }

        public override int Read()
        {
            if (_position == -1)
                return -1;

            // The byte comes from BaseStream, bypassing StreamReader's buffer and decoding, so
            // each byte is returned as one value.
            int nextbyte = base.BaseStream.ReadByte();
            DecrementPosition();

            return nextbyte;
        }        

        public override int Read(char[] buffer, int index, int count)
        {
            int nextbyte;
            int i = 0;
            for (; i < count; i++)
            {
                nextbyte = Read();
                if (nextbyte == -1)
                    break;

                buffer[index + i] = (char)nextbyte;
            }
            return i;
        }

        /// <summary>
        /// Reading backwards, a CRLF ending appears as '\n' and then '\r', so a '\n' ends the line
        /// and a following '\r' is consumed with it.
        /// </summary>
        public override string ReadLine()
        {
            if (_position > -1)
            {
                StringBuilder lineBuilder = new StringBuilder();

                int nextbyte;
                while ((nextbyte = Read()) != -1)
                {
                    if (nextbyte == '\n')
                    {
                        nextbyte = Read();

                        if (nextbyte == '\r')
                            break;

                        // The byte just read was not '\r', so return to that byte so that it
                        // begins the next line.
                        if (nextbyte != -1)
                        {
                            // Read already moved past that byte, so the increment restores
                            // _position to it and the seek puts the stream there; for a byte at
                            // index 0, _position goes from -1 to 0.
                            _position++;
                            BaseStream.Seek(_position, SeekOrigin.Begin);
                        }
                        break;
                    }
                    else
                    {
                        lineBuilder.Append((char)nextbyte);
                    }
                }

                // reverse the string line
                char[] array = lineBuilder.ToString().ToCharArray();

                // Bytes were gathered last to first, so reversing restores the line's order; a
                // stream ending in a line break returns an empty line first.
                IEnumerable<char> reverseEnumerable = Enumerable.Reverse(array);
                char[] reversedArr = Enumerable.ToArray(reverseEnumerable);                
                string reversedLine = new string(reversedArr);

                return reversedLine;
            }
            // null once the start has been passed, which ends the ReadToEnd loop.
            return null;
        }

        public override string ReadToEnd()
        {
            string readline = null;
            StringBuilder sb = new StringBuilder();

            while ((readline = ReadLine()) != null)
            {
                sb.AppendLine(readline);
            }

            char r = '\r';
            char n = '\n';
            string correct = new string(new char[] { r, n });
            string wrong = new string(new char[] { n, r });

            // Lines are joined with Environment.NewLine in the order read, last line first, and
            // every "\n\r" pair in the joined text is then turned into "\r\n".
            sb.Replace(wrong, correct);

            return sb.ToString();
        }
    }
}
