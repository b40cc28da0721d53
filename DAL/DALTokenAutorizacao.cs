/*
 * Keeps authorization token records keyed by certificate fingerprint in the
 * "CacheAutorizacaoToken" LiteDB collection of the shared database file. Insertion replaces a
 * stored record with the same fingerprint, reading returns a stored record for a fingerprint, and
 * removal deletes every record for it. Stored records with a null fingerprint are skipped by every
 * lookup. Each call opens and disposes its own database handle and rethrows failures.
 */
using INFO;
using LiteDB;
using System;
using System.Linq;

namespace DAL
{
    public class DALTokenAutorizacao
    {
        public bool InserirTokenAutorizacao(INFOCacheAutorizacaoToken token)
        {
            bool blnRetorno = false;
            try
            {


                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    var collection = db.GetCollection<INFOCacheAutorizacaoToken>("CacheAutorizacaoToken");

                    var lstCacheAutorizacao = collection.FindAll().ToList();


                    if (token != null)
                    {
                        // Stored records without a fingerprint are passed over, and only the first
                        // match is removed. When the new token's fingerprint is null, Equals(null)
                        // is false and nothing is removed.
                        var tokenFind = lstCacheAutorizacao
                            .Where(x => x.CertificateFingerprint!= null && x.CertificateFingerprint.Equals(token.CertificateFingerprint))
                            .FirstOrDefault();

                        if (tokenFind != null)
                        {
                            blnRetorno = collection.Delete(tokenFind.Id);
                        }

                        // Any caller Id is replaced with a new GUID, so the unique Id index does
                        // not reject the insert. True is returned after the insert whatever the
                        // delete reported, and a null token returns false.
                        token.Id = System.Guid.NewGuid().ToString();
                        collection.Insert(token);
                        // Index document using a document property  
                        collection.EnsureIndex(x => x.Id, true);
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

        public INFOCacheAutorizacaoToken? ObterTokenAutorizacao(string pStrCertificateFingerprint)
        {
            INFOCacheAutorizacaoToken? infoTokenAutorizacao = null;

            try
            {
                

                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    var collection = db.GetCollection<INFOCacheAutorizacaoToken>("CacheAutorizacaoToken");

                    var lstCacheAutorizacaoToken = collection.FindAll();


                    // The loop does not stop at a match, so when several records share the
                    // fingerprint the last one enumerated is returned. Null means none matched.
                    foreach (var item in lstCacheAutorizacaoToken)
                    {
                        if (item.CertificateFingerprint is not null && item.CertificateFingerprint.Equals(pStrCertificateFingerprint))
                        {
                            infoTokenAutorizacao = item;
                        }

                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return infoTokenAutorizacao;
        }



        public bool RemoverTokenAutorizacao(string pStrCertificateFingerprint)
        {
            bool blnRetorno = false;
            try
            {

                using (var db = new LiteDatabase(DALGlobal.DbFullPath))
                {
                    var collection = db.GetCollection<INFOCacheAutorizacaoToken>("CacheAutorizacaoToken");

                    var lstCacheAutorizacaoToken = collection.FindAll();
                    foreach (var item in lstCacheAutorizacaoToken)
                    {
                        if (item.CertificateFingerprint is not null && item.CertificateFingerprint.Equals(pStrCertificateFingerprint))
                        {
                            // Every matching record is deleted, and the return value comes from
                            // the last Delete, or false if no record matched.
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

    }
}
