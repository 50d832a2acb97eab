// Stand-in for SQL Server and the SQL Server Browser, on 127.0.0.1 only. The instances, their
// logins and databases come from sqlserver.xml of the stand-ins' data folder (DALROTO_STUB_DATA,
// default stubs/data). The browser answers the UDP requests on port 1434 with the instances; each
// instance speaks enough TDS 7.4 on its own TCP port for a SQL login (checked against its logins)
// and the databases query of SqlConnection.GetSchema("Databases"); other batches end without rows.
// It runs until it is stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using DalroTo.StandIns;

namespace SqlServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            XElement data = XDocument.Load(StubDataFile.PathOf("sqlserver.xml")).Root;
            List<Instance> instances = data.Elements("instance").Select(i => new Instance(i, (string)data.Attribute("host"))).ToList();

            foreach (Instance instance in instances)
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, instance.Port);
                listener.Start();
                new Thread(() => Accept(listener, instance)) { IsBackground = true }.Start();
            }
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434)))
            {
                Console.WriteLine("SQL Server stand-in: {0} instance(s), browser on 127.0.0.1:1434", instances.Count);
                Browse(udp, instances);
            }
            return 0;
        }

        /// <summary>The browser: one answer listing every instance to a list request (2), the named one to a request naming an instance (4).</summary>
        private static void Browse(UdpClient udp, List<Instance> instances)
        {
            while (true)
            {
                IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                byte[] request = udp.Receive(ref client);
                IEnumerable<Instance> answer = instances;
                // Only list requests (2) and single-instance requests (4) are answered. Any other
                // request gets no reply, including the unicast list request (3), which the real
                // browser also answers.
                if (request.Length > 1 && request[0] == 4)
                {
                    string name = Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0');
                    answer = instances.Where(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
                }
                else if (request.Length == 0 || request[0] != 2)
                {
                    continue;
                }
                StringBuilder reply = new StringBuilder();
                foreach (Instance instance in answer)
                {
                    reply.AppendFormat("ServerName;{0};InstanceName;{1};IsClustered;No;Version;{2};tcp;{3};;",
                        instance.Host, instance.Name, instance.Version, instance.Port);
                }
                if (reply.Length > 0)
                {
                    byte[] text = Encoding.ASCII.GetBytes(reply.ToString());
                    byte[] packet = new byte[3 + text.Length];
                    packet[0] = 5;
                    BitConverter.GetBytes((ushort)text.Length).CopyTo(packet, 1);
                    text.CopyTo(packet, 3);
                    udp.Send(packet, packet.Length, client);
                }
            }
        }

        private static void Accept(TcpListener listener, Instance instance)
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() =>
                {
                    try
                    {
                        using (client)
                        {
                            new Session(client.GetStream(), instance).Run();
                        }
                    }
                    catch (IOException)
                    {
                    }
                }) { IsBackground = true }.Start();
            }
        }
    }

    internal class Instance
    {
        public Instance(XElement element, string host)
        {
            Host = host;
            Name = (string)element.Attribute("name");
            Port = (int)element.Attribute("port");
            Version = (string)element.Attribute("version");
            // Login names match here without regard to case, while on a real server this depends
            // on its collation.
            Logins = element.Elements("login").ToDictionary(l => (string)l.Attribute("name"), l => (string)l.Attribute("password"), StringComparer.OrdinalIgnoreCase);
            Databases = element.Elements("database").Select(d => (string)d.Attribute("name")).ToList();
        }

        public string Host { get; private set; }
        public string Name { get; private set; }
        public int Port { get; private set; }
        public string Version { get; private set; }
        public Dictionary<string, string> Logins { get; private set; }
        public List<string> Databases { get; private set; }
    }

    /// <summary>One client connection: pre-login, login, then batches and RPC requests.</summary>
    internal class Session
    {
        private const byte PRELOGIN = 0x12, LOGIN7 = 0x10, SQLBATCH = 0x01, RPC = 0x03, TABULAR = 0x04;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly Stream m_Stream;
        private readonly Instance m_Instance;
        private string m_Database = "master";

        public Session(Stream stream, Instance instance)
        {
            m_Stream = stream;
            m_Instance = instance;
        }

        public void Run()
        {
            byte type;
            byte[] message;
            while ((message = Read(out type)) != null)
            {
                switch (type)
                {
                    case PRELOGIN: Send(PreLoginAnswer()); break;
                    case LOGIN7:
                        if (!Login(message)) return;
                        break;
                    case SQLBATCH:
                    case RPC: Send(Query(message, type == RPC)); break;
                    // Any other message type, such as an attention request, ends the session here,
                    // while the real server answers it and keeps the connection.
                    default: return;
                }
            }
        }

        /// <summary>A whole message of one or more packets, or null at the end of the stream.</summary>
        private byte[] Read(out byte type)
        {
            type = 0;
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                if (!ReadFully(header)) return null;
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(body)) return null;
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private bool ReadFully(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int count = m_Stream.Read(buffer, read, buffer.Length - read);
                if (count <= 0) return false;
                read += count;
            }
            return true;
        }

        private void Send(byte[] body)
        {
            // Each answer goes out as one packet marked as the last, whatever its size, while the
            // real server splits answers at the packet size it announces at login.
            byte[] packet = new byte[body.Length + 8];
            packet[0] = TABULAR;
            packet[1] = 0x01;
            packet[2] = (byte)(packet.Length >> 8);
            packet[3] = (byte)packet.Length;
            packet[6] = 1;
            body.CopyTo(packet, 8);
            m_Stream.Write(packet, 0, packet.Length);
            m_Stream.Flush();
        }

        private byte[] PreLoginAnswer()
        {
            Version version = new Version(m_Instance.Version);
            byte[] options = { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF };
            return options.Concat(new byte[] { (byte)version.Major, (byte)version.Minor, (byte)(version.Build >> 8), (byte)version.Build, 0, 0, 2, 0, 0 }).ToArray();
        }

        /// <summary>Checks the SQL login; answers LOGINACK or the login failure error.</summary>
        private bool Login(byte[] login)
        {
            string user = LoginString(login, 40);
            byte[] password = LoginBytes(login, 44);
            string database = LoginString(login, 68);
            for (int i = 0; i < password.Length; i++)
            {
                byte b = (byte)(password[i] ^ 0xA5);
                password[i] = (byte)((b << 4) | (b >> 4));
            }
            string stored;
            bool valid = m_Instance.Logins.TryGetValue(user, out stored) && stored == Encoding.Unicode.GetString(password);
            if (valid && !string.IsNullOrEmpty(database))
            {
                valid = m_Instance.Databases.Contains(database, StringComparer.OrdinalIgnoreCase);
            }

            TokenWriter tokens = new TokenWriter();
            if (!valid)
            {
                // An unknown database gives only error 18456 here, while the real server also
                // reports error 4060, naming the database it could not open.
                tokens.Error(18456, 14, string.Format("Login failed for user '{0}'.", user), m_Instance.Name);
                tokens.Done(0xFD, 0x0002, 0, 0);
                Send(tokens.ToArray());
                return false;
            }
            if (!string.IsNullOrEmpty(database))
            {
                // The database named at login only feeds the ENVCHANGE answer. No later batch uses
                // or changes it, while the real server runs queries in it and switches it on USE.
                m_Database = database;
            }
            Version version = new Version(m_Instance.Version);
            tokens.EnvChange(1, m_Database, "master");
            tokens.EnvChangeCollation(Collation);
            tokens.EnvChange(4, "4096", "4096");
            tokens.LoginAck(version);
            tokens.Done(0xFD, 0, 0, 0);
            Send(tokens.ToArray());
            return true;
        }

        private static string LoginString(byte[] login, int position)
        {
            return Encoding.Unicode.GetString(LoginBytes(login, position));
        }

        private static byte[] LoginBytes(byte[] login, int position)
        {
            int offset = BitConverter.ToUInt16(login, position);
            int length = BitConverter.ToUInt16(login, position + 2) * 2;
            return login.Skip(offset).Take(length).ToArray();
        }

        /// <summary>The databases query answers with the instance's databases; anything else with no rows.</summary>
        private byte[] Query(byte[] request, bool rpc)
        {
            string text = Encoding.Unicode.GetString(request);
            TokenWriter tokens = new TokenWriter();
            // Requests are matched by searching their decoded text for sysdatabases, so any batch
            // or RPC that mentions it gets the database list, while the real server runs the
            // statement itself.
            if (text.IndexOf("sysdatabases", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                tokens.DatabaseColumns(Collation);
                for (int i = 0; i < m_Instance.Databases.Count; i++)
                {
                    // Ids follow the order in sqlserver.xml, starting at 1, and every row carries
                    // the same fixed create_date, unlike the per-database values of a real server.
                    tokens.DatabaseRow(m_Instance.Databases[i], (short)(i + 1));
                }
                tokens.Done(rpc ? (byte)0xFF : (byte)0xFD, rpc ? (ushort)0x0011 : (ushort)0x0010, 0xC1, m_Instance.Databases.Count);
            }
            else if (!rpc)
            {
                tokens.Done(0xFD, 0, 0, 0);
            }
            if (rpc)
            {
                tokens.ReturnStatus(0);
                tokens.Done(0xFE, 0, 0xE0, 0);
            }
            return tokens.ToArray();
        }
    }

    /// <summary>Writes the TDS tokens of a tabular result.</summary>
    internal class TokenWriter
    {
        private readonly MemoryStream m_Stream = new MemoryStream();
        private readonly BinaryWriter m_Writer;

        public TokenWriter()
        {
            m_Writer = new BinaryWriter(m_Stream, Encoding.Unicode);
        }

        public byte[] ToArray()
        {
            m_Writer.Flush();
            return m_Stream.ToArray();
        }

        private static byte[] BVarChar(string text)
        {
            byte[] chars = Encoding.Unicode.GetBytes(text ?? string.Empty);
            return new[] { (byte)(chars.Length / 2) }.Concat(chars).ToArray();
        }

        private void WithLength(byte token, byte[] body)
        {
            m_Writer.Write(token);
            m_Writer.Write((ushort)body.Length);
            m_Writer.Write(body);
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            WithLength(0xE3, new[] { type }.Concat(BVarChar(newValue)).Concat(BVarChar(oldValue)).ToArray());
        }

        public void EnvChangeCollation(byte[] collation)
        {
            WithLength(0xE3, new byte[] { 7, (byte)collation.Length }.Concat(collation).Concat(new byte[] { 0 }).ToArray());
        }

        public void LoginAck(Version version)
        {
            byte[] body = new byte[] { 1, 0x74, 0x00, 0x00, 0x04 }
                .Concat(BVarChar("Microsoft SQL Server"))
                .Concat(new[] { (byte)version.Major, (byte)version.Minor, (byte)(version.Build >> 8), (byte)version.Build }).ToArray();
            WithLength(0xAD, body);
        }

        public void Error(int number, byte severity, string message, string server)
        {
            byte[] text = Encoding.Unicode.GetBytes(message);
            byte[] body = BitConverter.GetBytes(number).Concat(new byte[] { 1, severity })
                .Concat(BitConverter.GetBytes((ushort)message.Length)).Concat(text)
                .Concat(BVarChar(server)).Concat(BVarChar(string.Empty)).Concat(BitConverter.GetBytes(0)).ToArray();
            WithLength(0xAA, body);
        }

        public void Done(byte token, ushort status, ushort command, long rows)
        {
            m_Writer.Write(token);
            m_Writer.Write(status);
            m_Writer.Write(command);
            m_Writer.Write(rows);
        }

        public void ReturnStatus(int value)
        {
            m_Writer.Write((byte)0x79);
            m_Writer.Write(value);
        }

        /// <summary>database_name nvarchar(128), dbid smallint, create_date datetime.</summary>
        public void DatabaseColumns(byte[] collation)
        {
            m_Writer.Write((byte)0x81);
            m_Writer.Write((ushort)3);
            m_Writer.Write(0u); m_Writer.Write((ushort)0x0001); m_Writer.Write((byte)0xE7); m_Writer.Write((ushort)256); m_Writer.Write(collation); m_Writer.Write(BVarChar("database_name"));
            m_Writer.Write(0u); m_Writer.Write((ushort)0x0001); m_Writer.Write((byte)0x26); m_Writer.Write((byte)2); m_Writer.Write(BVarChar("dbid"));
            m_Writer.Write(0u); m_Writer.Write((ushort)0x0001); m_Writer.Write((byte)0x6F); m_Writer.Write((byte)8); m_Writer.Write(BVarChar("create_date"));
        }

        public void DatabaseRow(string name, short id)
        {
            byte[] chars = Encoding.Unicode.GetBytes(name);
            m_Writer.Write((byte)0xD1);
            m_Writer.Write((ushort)chars.Length);
            m_Writer.Write(chars);
            m_Writer.Write((byte)2);
            m_Writer.Write(id);
            m_Writer.Write((byte)8);
            m_Writer.Write((int)(new DateTime(2020, 1, 1) - new DateTime(1900, 1, 1)).TotalDays);
            m_Writer.Write(0u);
        }
    }
}
