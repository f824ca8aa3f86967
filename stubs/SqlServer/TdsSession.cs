// Stand-in for SQL Server: one SqlClient connection. PRELOGIN (without encryption), LOGIN7,
// SQL batches and RPC calls are answered in TDS; every statement runs on MariaDB, and a MariaDB
// error goes back as an ERROR token, which SqlClient throws as SqlException.
using System.Data;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

namespace SqlServerStandIn;

public class TdsSession
{
    const byte SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
    const ushort SelectCommand = 0xC1;
    const ushort ExecuteSqlProcId = 10;
    const int PacketSize = 4096;

    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly MySqlConnection connection;
    byte packetId;

    public TdsSession(TcpClient client, string mariaDb)
    {
        this.client = client;
        stream = client.GetStream();
        connection = new MySqlConnection(mariaDb);
    }

    public async Task RunAsync()
    {
        using (client)
        using (connection)
        {
            try
            {
                for (byte[] message; (message = await ReadMessageAsync()) != null;)
                {
                    TdsWriter reply = new TdsWriter();
                    byte type = message[0];
                    byte[] payload = message[1..];
                    switch (type)
                    {
                        case PreLogin: reply.PreLoginResponse(); break;
                        // The LOGIN7 payload is never read, so any user name, password and
                        // database are accepted, unlike SQL Server. The session works on whatever
                        // database the MariaDB connection string opens.
                        case Login7: await LoginAsync(reply); break;
                        case SqlBatch: await BatchAsync(payload, reply); break;
                        case Rpc: await RpcAsync(payload, reply); break;
                        // Nothing is cancelled, since each message is answered in full before the
                        // next is read. The reply only acknowledges the attention.
                        case Attention: reply.DoneToken(TdsWriter.Done, TdsWriter.DoneAttention, 0, 0); break;
                        default: throw new NotSupportedException($"TDS message type 0x{type:X2}");
                    }
                    await SendAsync(reply.ToArray());
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is EndOfStreamException)
            {
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }
    }

    async Task LoginAsync(TdsWriter reply)
    {
        try
        {
            await connection.OpenAsync();
            reply.LoginAck(connection.Database);
        }
        catch (MySqlException e)
        {
            reply.Error(18456, "Login failed: " + e.Message);
            reply.DoneToken(TdsWriter.Done, TdsWriter.DoneError, 0, 0);
        }
    }

    async Task BatchAsync(byte[] payload, TdsWriter reply)
    {
        int headers = BitConverter.ToInt32(payload, 0);
        string sql = Encoding.Unicode.GetString(payload, headers, payload.Length - headers);
        using MySqlCommand command = new MySqlCommand(TSql.ToMariaDb(sql), connection);
        await ExecuteAsync(command, reply, TdsWriter.Done, TdsWriter.Done, null);
    }

    /// <summary>
    /// A stored procedure keeps its name and its parameters' names and directions;
    /// sp_executesql runs its statement with the parameters that follow the declarations.
    /// </summary>
    async Task RpcAsync(byte[] payload, TdsWriter reply)
    {
        TdsReader request = new TdsReader(payload, BitConverter.ToInt32(payload, 0));
        ushort nameLength = request.UShort();
        string procedure = nameLength == 0xFFFF ? null : request.Unicode(nameLength);
        ushort procId = nameLength == 0xFFFF ? request.UShort() : (ushort)0;
        request.UShort();
        List<RpcParameter> parameters = new List<RpcParameter>();
        while (!request.End)
        {
            parameters.Add(request.Parameter());
        }

        using MySqlCommand command = new MySqlCommand { Connection = connection };
        if (procId == ExecuteSqlProcId || string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            command.CommandText = TSql.ToMariaDb((string)parameters[0].Value);
            parameters.RemoveRange(0, Math.Min(2, parameters.Count));
        }
        else if (procedure != null)
        {
            command.CommandText = procedure;
            command.CommandType = CommandType.StoredProcedure;
        }
        else
        {
            // Any procedure id other than sp_executesql's is refused here, and the exception ends
            // the connection.
            throw new NotSupportedException($"RPC procedure id {procId}");
        }
        foreach (RpcParameter parameter in parameters)
        {
            command.Parameters.Add(new MySqlParameter(parameter.Name, parameter.Value ?? DBNull.Value)
            {
                Direction = parameter.Output ? ParameterDirection.Output : ParameterDirection.Input,
            });
        }
        await ExecuteAsync(command, reply, TdsWriter.DoneInProc, TdsWriter.DoneProc, parameters);
    }

    /// <summary>
    /// Runs the command and writes its result sets, each ended by resultDone, then (for an RPC)
    /// the return status and the output parameters, then the final done token.
    /// </summary>
    async Task ExecuteAsync(MySqlCommand command, TdsWriter reply, byte resultDone, byte finalDone, List<RpcParameter> parameters)
    {
        int recordsAffected;
        try
        {
            using (MySqlDataReader reader = await command.ExecuteReaderAsync())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    byte[][] types = reply.ColumnMetadata(reader);
                    long rows = 0;
                    for (; await reader.ReadAsync(); rows++)
                    {
                        reply.Row(reader, types);
                    }
                    reply.DoneToken(resultDone, TdsWriter.DoneMore | TdsWriter.DoneCount, SelectCommand, rows);
                } while (await reader.NextResultAsync());
                recordsAffected = reader.RecordsAffected;
            }
        }
        catch (MySqlException e)
        {
            // Error numbers are MariaDB's plus 50000, not SQL Server's, so code that tests
            // SqlException.Number for SQL Server values sees other numbers.
            reply.Error(50000 + e.Number, e.Message);
            reply.DoneToken(finalDone, TdsWriter.DoneError, 0, 0);
            return;
        }
        if (parameters != null)
        {
            // The return status is always 0, unlike SQL Server, which sends the procedure's RETURN
            // value.
            reply.ReturnStatus(0);
            for (int index = 0; index < parameters.Count; index++)
            {
                if (parameters[index].Output) reply.ReturnValue(index, parameters[index], command.Parameters[index].Value);
            }
        }
        reply.DoneToken(finalDone, recordsAffected >= 0 ? TdsWriter.DoneCount : (ushort)0, 0, Math.Max(recordsAffected, 0));
    }

    /// <summary>The next message: its type, then the payload of all its packets.</summary>
    async Task<byte[]> ReadMessageAsync()
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        do
        {
            if (await stream.ReadAtLeastAsync(header, 8, false) < 8) return null;
            if (message.Length == 0) message.WriteByte(header[0]);
            byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
            await stream.ReadExactlyAsync(body);
            message.Write(body);
        } while ((header[1] & 0x01) == 0);
        return message.ToArray();
    }

    async Task SendAsync(byte[] data)
    {
        int offset = 0;
        do
        {
            int length = Math.Min(PacketSize - 8, data.Length - offset);
            byte[] packet = new byte[length + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(offset + length == data.Length ? 0x01 : 0x00);
            packet[2] = (byte)((length + 8) >> 8);
            packet[3] = (byte)(length + 8);
            // Every packet header carries the same fixed SPID.
            packet[5] = 0x33;
            packet[6] = packetId++;
            Buffer.BlockCopy(data, offset, packet, 8, length);
            await stream.WriteAsync(packet);
            offset += length;
        } while (offset < data.Length);
    }
}
