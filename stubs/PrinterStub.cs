// Stands in for a network printer's SNMP agent: on UDP port 161 it answers each SNMPv1 GetRequest
// with a GetResponse that carries the request's request-id and OID and, as an OCTET STRING, the
// description given on the command line.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

public static class PrinterStub
{
    public static void Main(string[] args)
    {
        Serve(new UdpClient(161), args[0]);
    }

    public static void Serve(UdpClient server, string description)
    {
        while (true)
        {
            IPEndPoint client = null;
            byte[] request = server.Receive(ref client);
            // The request's primitive elements in order: version, community, request-id,
            // error-status, error-index, OID, NULL.
            List<byte[]> elements = new List<byte[]>();
            int pos = 0;
            while (pos + 1 < request.Length)
            {
                int start = pos;
                byte tag = request[pos++];
                int length = request[pos++];
                if (length > 0x80)
                {
                    int count = length & 0x7F;
                    length = 0;
                    while (count-- > 0)
                    {
                        length = (length << 8) | request[pos++];
                    }
                }
                if ((tag & 0x20) != 0)
                {
                    continue;
                }
                pos += length;
                byte[] element = new byte[pos - start];
                System.Array.Copy(request, start, element, 0, element.Length);
                elements.Add(element);
            }
            byte[] zero = { 0x02, 0x01, 0x00 };
            byte[] binding = Encode(0x30, elements[5], Encode(0x04, Encoding.ASCII.GetBytes(description)));
            byte[] reply = Encode(0x30, elements[0], elements[1],
                Encode(0xA2, elements[2], zero, zero, Encode(0x30, binding)));
            server.Send(reply, reply.Length, client);
        }
    }

    private static byte[] Encode(byte tag, params byte[][] parts)
    {
        List<byte> content = new List<byte>();
        foreach (byte[] part in parts)
        {
            content.AddRange(part);
        }
        List<byte> element = new List<byte> { tag };
        if (content.Count >= 0x80)
        {
            element.Add(content.Count > 0xFF ? (byte)0x82 : (byte)0x81);
            if (content.Count > 0xFF)
            {
                element.Add((byte)(content.Count >> 8));
            }
        }
        element.Add((byte)content.Count);
        element.AddRange(content);
        return element.ToArray();
    }
}
