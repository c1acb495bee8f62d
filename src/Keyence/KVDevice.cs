/*
 * Holds a device address as a letter prefix plus a number, built either by parsing a name or from
 * the two parts, and rebuilds the name and the next address from them.
 */
using System.Text.RegularExpressions;

namespace PlcKit.Keyence
{
    public class KVDevice
    {
        protected string suffix;
        protected int number;

        public KVDevice(string name)
        {
            InitializeFromName(name);
        }

        /// <summary>
        /// Takes the first run of letters and the first run of digits anywhere in the name: "DM100"
        /// gives "DM" and 100, while "100" gives an empty suffix; a name without digits makes
        /// int.Parse throw.
        /// </summary>
        protected virtual void InitializeFromName(string name)
        {
            Regex suffixRegex = new Regex(@"[A-Za-z]+");
            Match m = suffixRegex.Match(name);
            suffix = m.Value;

            Regex numberRegex = new Regex(@"\d+");
            m = numberRegex.Match(name);
            number = int.Parse(m.Value);
        }

        public KVDevice(string suffix, int number)
        {
            this.suffix = suffix;
            this.number = number;
        }

        public string Suffix
        {
            get { return suffix; }
        }

        public int Number
        {
            get { return number; }
        }

        public virtual string Name
        {
            get
            {
                if (suffix != null)
                {
                    return suffix + number.ToString();
                }
                else
                {
                    //suffixがない場合も有り得る
                    return number.ToString();
                }
            }
        }

        /// <summary>
        /// No upper bound or range check: "DM100" gives "DM101".
        /// </summary>
        public KVDevice NextDevice
        {
            get
            {
                return new KVDevice(suffix, number + 1);
            }
        }

    }
}
