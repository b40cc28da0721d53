/*
 * Persists certificates and per-certificate token validity records in two LiteDB collections in
 * the shared database file named by DALGlobal. Certificates are stored as text with an alias, and
 * an insert skips any certificate whose alias is already stored. Reads and removals rebuild
 * X509Certificate2 objects from that text, and removal matches them by thumbprint. Validity
 * records are keyed by certificate fingerprint: inserting replaces the earlier record for that
 * fingerprint, and reads or deletes find it by exact string equality. Each method opens and
 * disposes its own database handle and rethrows any failure.
 */
using INFO;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace DAL
{
    public class DALCertificado
    {
        public bool InserirCertificado(INFOCertificado objCertificado)
        {
            bool blnRetorno = false;
            try
            {

                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    var collection = db.GetCollection<INFOCertificado>("Certificado");

                    // All stored certificates are loaded once, so the alias check below runs in
                    // memory rather than as a database query.
                    var lstCertificados = collection.FindAll().ToList();

                    if (objCertificado != null)
                    {
                        if (objCertificado.Certificado == null)
                        {
                            throw new Exception("O Certificado retornado pela API não pode ser nulo.");
                        }
                        else
                        {
                            bool blnJaExisteCertificados = false;

                            // A fresh GUID is assigned before the duplicate check, so even a
                            // certificate that is skipped comes back with its Id changed.
                            objCertificado.Id = System.Guid.NewGuid().ToString();

                            if (lstCertificados.Count > 0)
                            {
                                // Only the alias decides whether the certificate is already
                                // stored; different certificate text under an existing alias is
                                // not saved.
                                blnJaExisteCertificados = lstCertificados.Any(p => p.Alias == objCertificado.Alias);
                            }

                            if (blnJaExisteCertificados == false || lstCertificados.Count == 0)
                            {                          
                                collection.Insert(objCertificado);

                                // The unique index on Id is created on first use and reused
                                // afterwards. Because every insert carries a new GUID, this index
                                // does not reject inserts here.
                                collection.EnsureIndex(x => x.Id, true);
                            }

                            // True is also returned when the alias already existed and nothing was
                            // inserted. Only a null argument or null certificate text ends in an
                            // exception.
                            blnRetorno = true;
                        }
                    }
                    else
                    {
                        throw new Exception("A lista de certificados não pode ser nula.");
                    }
                    return blnRetorno;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public bool InserirListaCertificados(List<INFOCertificado> lstCertificado)
        {
            bool blnRetorno = false;
            try
            {

                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    var collection = db.GetCollection<INFOCertificado>("Certificado");

                    // This list is loaded once and extended below, and it serves as the set of
                    // known aliases for the whole batch.
                    var lstCertificados = collection.FindAll().ToList();

                    if (lstCertificado != null)
                    {
                        foreach (INFOCertificado certificado in lstCertificado)
                        {

                            if (certificado.Certificado == null)
                            {
                                // The batch stops at the first entry without certificate text.
                                // Entries before it were already passed to Insert, so a partial
                                // batch can remain stored.
                                throw new Exception("O Certificado retornado pela API não pode ser nulo.");
                            }
                            else
                            {
                                bool blnJaExisteCertificados = false;

                                certificado.Id = System.Guid.NewGuid().ToString();

                                if (lstCertificados.Count > 0)
                                {
                                    blnJaExisteCertificados = lstCertificados.Any(p => p.Alias == certificado.Alias);
                                }

                                if (blnJaExisteCertificados == false || lstCertificados.Count == 0)
                                {
                                    collection.Insert(certificado);
                                    collection.EnsureIndex(x => x.Id, true);
                                    // Adding the new entry to the in-memory list makes later
                                    // entries in the same batch with that alias count as
                                    // duplicates. For example, with an empty collection and a
                                    // batch of two entries both aliased X, only the first is
                                    // inserted.
                                    lstCertificados.Add(certificado);
                                }

                            }

                        }
                        // As in InserirCertificado, true means the list was processed, not that
                        // any entry was added; an empty list also yields true.
                        blnRetorno = true;
                    }
                    else
                    {
                        throw new Exception("A lista de certificados não pode ser nula.");
                    }
                    return blnRetorno;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public List<Tuple<string, X509Certificate2>> ListarCertificadosInstalados()
        {
            List<Tuple<string, X509Certificate2>> lstCertificado = null;

            try
            {
                lstCertificado = new List<Tuple<string, X509Certificate2>>();

                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    // Obtém a coleção
                    var collection = db.GetCollection<INFOCertificado>("Certificado");

                    var lstCerts = collection.FindAll().ToList();


                    foreach (INFOCertificado item in lstCerts)
                    {
                        // The stored string is turned back into bytes with UTF-8 and handed to the
                        // X509Certificate2 constructor, so it must be certificate text that
                        // constructor can parse. Otherwise the constructor throws and the whole
                        // listing fails.
                        X509Certificate2 Certificado = new X509Certificate2(Encoding.UTF8.GetBytes(item.Certificado));

                        // Each tuple pairs the stored alias (Item1) with the rebuilt certificate
                        // (Item2). The certificates are not disposed here, so they are left to the
                        // caller.
                        Tuple<string, X509Certificate2> tuple = new Tuple<string, X509Certificate2>(item.Alias, Certificado);

                        // Adiciona a tupla à lista
                        lstCertificado.Add(tuple);
                    }
                }
                return lstCertificado;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public bool RemoverCertificado(string thumbprint)
        {
            bool blnRetorno = false;

            try
            {
                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    var collection = db.GetCollection<INFOCertificado>("Certificado");

                    var lstCertificados = collection.FindAll();

                    foreach (var item in lstCertificados)
                    {
                        using (X509Certificate2 Certificado = new X509Certificate2(Encoding.UTF8.GetBytes(item.Certificado)))
                        {
                            // X509Certificate2.Thumbprint is an uppercase hexadecimal string, so
                            // the argument is uppercased and trimmed first. For example, " ab12 "
                            // becomes "AB12" before the ordinal comparison.
                            if (Certificado.Thumbprint.Equals(thumbprint.ToUpper().Trim()))
                            {
                                // Every certificate with this thumbprint is deleted, and the
                                // method returns the result of the last matching Delete. It stays
                                // false when nothing matched.
                                blnRetorno = collection.Delete(item.Id);
                            }
                        }

                    }
                }
                return blnRetorno;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        ///    Removendo validadeToken
        /// </summary>
        public bool RemoverValidadeToken(string pStrCertificateFingerprint)
        {
            bool blnRetorno = false;
            try
            {

                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    var collection = db.GetCollection<INFOValidadeToken>("ValidadeToken");

                    var lstValidadeToken = collection.FindAll();
                    foreach (var item in lstValidadeToken)
                    {
                        // Fingerprints must match exactly, with case and whitespace counting. Each
                        // match is deleted, and the result is that of the last deletion, or false
                        // if there was none.
                        if (item.CertificateFingerprint.Equals(pStrCertificateFingerprint))
                        {
                            blnRetorno = collection.Delete(item.Id);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return blnRetorno;
        }
        /// <summary>
        ///  Inserindo validadeToken
        /// </summary>
        public bool InserirValidadeToken(INFOValidadeToken validadeToken)
        {
            bool blnRetorno = false;
            try
            {


                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    var collection = db.GetCollection<INFOValidadeToken>("ValidadeToken");

                    var lstValidadeToken = collection.FindAll().ToList();


                    if (validadeToken != null)
                    {
                        // Only the first stored record with the same fingerprint is looked up.
                        // Insertion therefore acts as a replace for that fingerprint when at most
                        // one earlier record exists.
                        var validadeTokenFind = lstValidadeToken
                            .Where(x => x.CertificateFingerprint == validadeToken.CertificateFingerprint)
                            .FirstOrDefault();

                        if (validadeTokenFind != null)
                        {
                            blnRetorno = collection.Delete(validadeTokenFind.Id);
                        }

                        // The new record always gets a fresh GUID; the non-unique index on Id that
                        // follows is built only the first time and reused afterwards.
                        validadeToken.Id = System.Guid.NewGuid().ToString();
                        collection.Insert(validadeToken);
                        // Index document using a document property  
                        collection.EnsureIndex(x => x.Id);

                        // The outcome of the delete above is discarded, and true means the new
                        // record was inserted. A null argument returns false without an exception,
                        // unlike the certificate inserts.
                        blnRetorno = true;
                    }
                    return blnRetorno;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        ///   Obtém a validadeToken
        /// </summary>
        public INFOValidadeToken ObterValidadeToken(string pStrCertificateFingerprint)
        {
            INFOValidadeToken infoValidadeToken = null;

            try
            {
                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    var collection = db.GetCollection<INFOValidadeToken>("ValidadeToken");

                    var lstValidadeToken = collection.FindAll().ToList();


                    // The filter runs in memory over all loaded records and returns the first with
                    // exactly this fingerprint, or null when none is stored.
                    infoValidadeToken = lstValidadeToken
                        .Where(x => x.CertificateFingerprint.Equals(pStrCertificateFingerprint))
                        .FirstOrDefault();

                }

                return infoValidadeToken;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        ///   Listar todos as validadeToken
        /// </summary>
        public List<INFOValidadeToken> ListarValidadeToken()
        {
            List<INFOValidadeToken> lstValidadeToken = null;

           
            try
            {
                lstValidadeToken  = new List<INFOValidadeToken>();

                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    // Obtém a coleção
                    var collection = db.GetCollection<INFOValidadeToken>("ValidadeToken");

                    // The list created above is replaced by the query result, so an empty
                    // collection gives an empty list, never null.
                    lstValidadeToken = collection.FindAll().ToList();
                }
                return lstValidadeToken;
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }


    }
}
