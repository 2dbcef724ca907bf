/*
 * The connection to the service. SendData writes a string matrix as one line, the JSON array of
 * its rows; a background reader hands each line that the service sends, a reply or a push such
 * as 8400, to HandleData as a matrix. Rows shorter than the longest are padded with nulls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace TaobaoNetwork
{
    abstract class ClientBase
    {
        private JavaScriptSerializer js = new JavaScriptSerializer();
        private StreamWriter writer;

        public void Connect(string host, int port)
        {
            TcpClient tcp = new TcpClient(host, port);
            writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false));
            writer.AutoFlush = true;
            StreamReader reader = new StreamReader(tcp.GetStream(), new UTF8Encoding(false));
            Thread readThread = new Thread(() => ReadLoop(reader));
            readThread.IsBackground = true;
            readThread.Start();
        }

        public void SendData(string[,] data)
        {
            List<string[]> rows = new List<string[]>();
            for (int i = 0; i < data.GetLength(0); i++)
            {
                string[] row = new string[data.GetLength(1)];
                for (int j = 0; j < row.Length; j++)
                    row[j] = data[i, j];
                rows.Add(row);
            }
            writer.WriteLine(js.Serialize(rows));
        }

        public abstract void HandleData(string[,] str);

        private void ReadLoop(StreamReader reader)
        {
            // Reading ends when the connection is closed or broken.
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        object[][] rows = ((object[])js.DeserializeObject(line)).Cast<object[]>().ToArray();
                        string[,] data = new string[rows.Length, rows.Max(r => r.Length)];
                        for (int i = 0; i < rows.Length; i++)
                            for (int j = 0; j < rows[i].Length; j++)
                                data[i, j] = (string)rows[i][j];
                        lock (this)
                        {
                            HandleData(data);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
