/*
 * Describes one log file for a list. The constructor takes the creation time and description from
 * the file name, and the log duration from the time stored in the file's last binary sample
 * record. The ToString overloads format these for display.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Text;

namespace SolmeMex
{
    class TempLogFile
    {
        public DateTime CreationDate;
        public string DescriptionStr;
        public string FilePath;
        public TimeSpan LogDuration;

        public TempLogFile(string Filepath)
        {
            FilePath = Filepath;
            string FileName = Path.GetFileNameWithoutExtension(Filepath);
            // The name must have at least 11 characters: the first 10 are parsed as yyMMddHHmm,
            // the 11th is skipped, and the rest is the description. A shorter name makes Substring
            // throw outside the try.
            string dateStr = FileName.Substring(0,10);
            DescriptionStr = FileName.Substring(11, FileName.Length - 11);
            if(DateTime.TryParseExact(dateStr, "yyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out CreationDate) == false )
            {
                // An unparseable date leaves MinValue.
                CreationDate = DateTime.MinValue;
            }
            try {
                FileStream Fs = new FileStream(FilePath, FileMode.Open);
                StreamReader Sr = new StreamReader(Fs, Encoding.UTF8);
                if (Sr.EndOfStream == false )
                {
                    string lineString = Sr.ReadLine();
                    string []LogVarsSplit = lineString.Split('\t');
                    // Bytes before the binary part are the header line, its newline and the UTF-8
                    // preamble, so the file must be longer than this to hold a sample.
                    double TextFileHeaderSize = (double)(Encoding.UTF8.GetByteCount(lineString + Environment.NewLine) + Encoding.UTF8.GetPreamble().Length);
                    // A sample record is (fields/2 + 1) doubles of 8 bytes each: 5 tab-separated
                    // fields give 8 × 3 = 24 bytes.
                    int line_LogSampleSize = 8* ((LogVarsSplit.Length)/2+1);
                    Sr.Close();

                    Fs = new FileStream(FilePath, FileMode.Open);
                    using BinaryReader Br = new BinaryReader(Fs);
                    if (Fs.Length > TextFileHeaderSize)
                    {
                        // The first double of the last record is its time in seconds, which
                        // becomes the log duration.
                        Fs.Seek(-line_LogSampleSize, SeekOrigin.End);
                        double lastTime = Br.ReadDouble();
                        LogDuration = TimeSpan.FromSeconds(lastTime);
                    }
                    else
                    {
                        LogDuration = TimeSpan.FromSeconds(0);
                    }
                    Br.Close();
                    Fs.Close();
                }
                else
                {
                    Sr.Close();
                }
            }
            catch(Exception)
            {
                // Any open or read failure leaves a zero duration.
                LogDuration = TimeSpan.FromSeconds(0);
            }
        }

        public override string ToString()
        {
            return ToString(true);
        }

        // with_day shows the duration and day/month in front of the timestamp
        // with_day = false shows just the hrs:mins format instead, which might
        // be more appropriate if the list is ordered
        public virtual string ToString(bool with_day)         
        {
          // With with_day true the result is date, time and description only. Otherwise it is time
          // and description plus the duration in its two largest units: 26 h 5 min gives (1d 2h)
          // and 90 min gives (1h 30m).
          if(with_day == true) 
          {
            return CreationDate.ToString("yy/MM/dd HH:mm") + " - " + DescriptionStr;
          }
          else 
          {
              if (LogDuration > TimeSpan.FromDays(1))
              {
                  return CreationDate.ToString("HH:mm") + " - " + DescriptionStr
                         + " (" + LogDuration.ToString(@"%d") + "d " + LogDuration.ToString(@"%h") + "h" + ")";
              }
              else if (LogDuration > TimeSpan.FromHours(1))
              {
                  return CreationDate.ToString("HH:mm") + " - " + DescriptionStr
                         + " (" + LogDuration.ToString(@"%h") + "h " + LogDuration.ToString(@"%m") + "m" + ")";
              }
              else
              {
                  return CreationDate.ToString("HH:mm") + " - " + DescriptionStr
                         + " (" + LogDuration.ToString(@"%m") + "m " + LogDuration.ToString(@"%s") + "s" + ")";
              }
          }
        }
    }
}
