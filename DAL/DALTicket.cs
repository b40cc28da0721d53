/*
 * Stores ticket records in the "Ticket" LiteDB collection and finds them by the SHA-256 hash of
 * the ticket text. A caller hashes a ticket with calcTicketHash. ObtemINFOTicket,
 * AtualizaTicketToken and RemoverTicketToken then locate the stored record by comparing its
 * ticketHash, each loading the whole collection and scanning it in memory. Update and removal act
 * on the first match only and do nothing when nothing matches.
 */
using INFO;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DAL
{
    public class DALTicket
    {
        public bool InserirTicketToken(INFOTicket ticket)
        {
            bool blnRetorno = false;

            try
            {

                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    var collection = db.GetCollection<INFOTicket>("Ticket");

                    if (ticket != null)
                    {
                        // No Id or hash is set here. The lookups below find the record only
                        // through the ticketHash the caller filled in.
                        collection.Insert(ticket);

                        blnRetorno = true;
                    }
                    else
                    {
                        throw new Exception("Ticket não pode ser null.");
                    }

                    return blnRetorno;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public List<INFOTicket> ListarTicketsInstalados()
        {
            List<INFOTicket> lstTicket = null;

            try
            {
                lstTicket = new List<INFOTicket>();

                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    // Obtém a coleção
                    var collection = db.GetCollection<INFOTicket>("Ticket");

                    var lstTickets = collection.FindAll().ToList();

                    foreach (var ticket in lstTickets)

                    {

                        // Records are copied one by one into the list made above, giving the same
                        // content as the FindAll result.
                        lstTicket.Add(ticket);
                    }
                }
                return lstTicket;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public INFOTicket ObtemINFOTicket(string ticket)
        {
            INFOTicket infoTicketRetorno = null;
            // The raw ticket is hashed once and compared with each stored ticketHash. This works
            // only if records were stored with the same lowercase hex form that calcTicketHash
            // produces.
            string calculatedHash = calcTicketHash(ticket);

            // The database is opened through ListarTicketsInstalados. The first match ends the
            // loop, and null is returned when no record matches.
            foreach (INFOTicket objTicket in ListarTicketsInstalados())
            {
                if (objTicket.ticketHash.Equals(calculatedHash))
                {
                    infoTicketRetorno = objTicket;
                    break;
                }
            }
            return infoTicketRetorno;
        }

        public void AtualizaTicketToken(INFOTicket ticket)
        {
            try
            {
                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    var collection = db.GetCollection<INFOTicket>("Ticket");
                    var lstTickets = collection.FindAll().ToList();

                    foreach (var item in lstTickets)
                    {
                        // Only the five certificate and token fields below are copied, and the
                        // stored record keeps its other values. A ticket whose hash is not found
                        // is ignored without error.
                        if (item.ticketHash == ticket.ticketHash)
                        {
                            item.certificateBytes = ticket.certificateBytes;
                            item.pfx = ticket.pfx;
                            item.token = ticket.token;
                            item.csr = ticket.csr;
                            item.x509 = ticket.x509;
                            collection.Update(item);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public void RemoverTicketToken(INFOTicket ticket)
        {
            try
            {
                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    var collection = db.GetCollection<INFOTicket>("Ticket");
                    var lstTickets = collection.FindAll().ToList();

                    foreach (var item in lstTickets)
                    {
                        // Only the first record with this hash is deleted; any further records
                        // with the same hash stay.
                        if (item.ticketHash == ticket.ticketHash)
                        {
                            collection.Delete(item.Id);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public static String calcTicketHash(String ticket)
        {
            string strRetorno = string.Empty;
            try
            {
                using (SHA256Managed hashMaker = new SHA256Managed())
                {
                    // ASCII encoding replaces each non-ASCII character with '?' before hashing. A
                    // null ticket makes GetBytes throw.
                    byte[] hash = hashMaker.ComputeHash(Encoding.ASCII.GetBytes(ticket));
                    // BitConverter renders the 32-byte digest as dash-separated uppercase pairs
                    // such as "AB-01-...". Removing the dashes and lowercasing yields a
                    // 64-character string such as "ab01...".
                    strRetorno = BitConverter.ToString(hash).Replace("-", "").ToLower();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return strRetorno;
        }
    }
}
