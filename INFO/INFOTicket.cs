/*
 * LiteDB document for one ticket, holding its hash, token, key and certificate data in string and
 * byte-array fields, plus a3 container and key labels.
 */
using LiteDB;

namespace INFO
{
  public class INFOTicket
  {
    /// <summary>
    /// BsonId marks Id as the document key in LiteDB.
    /// </summary>
    [BsonId]
    public ObjectId Id
    {
      get;
      set;
    }

    public string ticketHash
    {
      get;
      set;
    }

    public byte[] pfx
    {
      get;
      set;
    }

    public string token
    {
      get;
      set;
    }

    public string privKey
    {
      get;
      set;
    }

    public string pubKey
    {
      get;
      set;
    }

    public string csr
    {
      get;
      set;
    }

    public string x509
    {
      get;
      set;
    }

    public byte[] certificateBytes
    {
      get;
      set;
    }

    public string a3ContainerName
    {
      get;
      set;
    }

    public string a3KeyLabel
    {
      get;
      set;
    }
  }
}
