using System;
using System.IO.Packaging;
using System.IO;

namespace SolmeMex
{
    /// <summary>
    /// Writes files into an OPC package through System.IO.Packaging, so the archive also gets a
    /// [Content_Types].xml entry. Call Open, then Zip one or more times, then Close.
    /// </summary>
    class ZipFile
    {
        string pathToZip;
        Package zip;

        public ZipFile(string zipFilename)
        {
            pathToZip = zipFilename;
            zip = null;
        }

        public void Open()
        {
            // FileMode.Create overwrites an existing archive.
            zip = Package.Open(pathToZip, FileMode.Create);
        }

        public void Zip(string pathtoFolder, string mask)
        {
            DirectoryInfo di = new DirectoryInfo(pathtoFolder);

            // нужно временно указать зип-у, где искать
            string oldEnvPath = Environment.CurrentDirectory;
            // Changes the working directory for the whole process because source files are opened
            // by relative name. The finally below restores it even if anything in the loop throws.
            Environment.CurrentDirectory = pathtoFolder;
            try
            {
                // получить массив файлов по маске
                FileInfo[] fiArr = di.GetFiles(mask);

                foreach (FileInfo file in fiArr)
                {
                    if (file.Exists)
                    {
                        // имя внутри архива
                        string sFileNameInArchive = Path.Combine(".", file.Name);

                        Uri uriFileInArchive = PackUriHelper.CreatePartUri(new Uri(sFileNameInArchive, UriKind.Relative));
                        // Part names must be unique; zipping the same file name twice throws.
                        PackagePart packagePart = zip.CreatePart(uriFileInArchive, "", CompressionOption.Maximum);

                        FileStream fileStream = new FileStream(sFileNameInArchive, FileMode.Open, FileAccess.Read);
                        Stream partStream = packagePart.GetStream();
                        copyStream(ref fileStream, partStream);
                        partStream.Close();
                        fileStream.Close();
                    }
                }
            }
            finally
            {
                // восстановить прежнее значение рабочего каталога
                Environment.CurrentDirectory = oldEnvPath;
            }
        }

        public void Close()
        {
            zip.Close();
        }

        private void copyStream(ref FileStream inputStream, Stream outputStream)
        {
            // The buffer is capped at 4096 bytes. An empty file gives a zero-length buffer, Read
            // returns 0 at once, and an empty part is written.
            byte[] buffer = new byte[(inputStream.Length < 4096) ? inputStream.Length : 4096];
            int bytesRead = 0;

            while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                outputStream.Write(buffer, 0, bytesRead);
            }
        }
    }
}
