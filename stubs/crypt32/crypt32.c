/*
 * STAND-IN for Windows' crypt32.dll (Linux has none): the two calls BLLGerenciarCertificado makes.
 * CertSetCertificateContextProperty keeps a CRYPT_KEY_PROV_INFO set for a certificate handle;
 * CertGetCertificateContextProperty hands it back (size query with a NULL buffer, then copy), FALSE where
 * nothing was set. Built with gcc into libcrypt32.so, which Mono loads for "crypt32.dll".
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define CERT_KEY_PROV_INFO_PROP_ID 2

typedef struct {
    uint16_t *ContainerName;
    uint16_t *ProvName;
    uint32_t ProvType;
    uint32_t Flags;
    uint32_t ProvParam;
    void *rgProvParam;
    uint32_t KeySpec;
} CRYPT_KEY_PROV_INFO;

typedef struct Entrada {
    void *handle;
    unsigned char *bloco; /* CRYPT_KEY_PROV_INFO followed by its strings */
    size_t tamanho;
    struct Entrada *proxima;
} Entrada;

static Entrada *lista = NULL;

static size_t tamanho_texto(const uint16_t *s)
{
    size_t n = 0;
    if (s == NULL) return 0;
    while (s[n] != 0) n++;
    return (n + 1) * sizeof(uint16_t);
}

static Entrada *achar(void *handle)
{
    for (Entrada *e = lista; e != NULL; e = e->proxima)
        if (e->handle == handle) return e;
    return NULL;
}

/* Copies the structure with its two strings into one block, the strings right after the structure. */
static size_t copiar(const CRYPT_KEY_PROV_INFO *origem, unsigned char *destino)
{
    size_t t1 = tamanho_texto(origem->ContainerName), t2 = tamanho_texto(origem->ProvName);
    if (destino != NULL) {
        CRYPT_KEY_PROV_INFO *copia = (CRYPT_KEY_PROV_INFO *)destino;
        *copia = *origem;
        copia->rgProvParam = NULL;
        copia->ContainerName = t1 ? (uint16_t *)(destino + sizeof(CRYPT_KEY_PROV_INFO)) : NULL;
        copia->ProvName = t2 ? (uint16_t *)(destino + sizeof(CRYPT_KEY_PROV_INFO) + t1) : NULL;
        if (t1) memcpy(copia->ContainerName, origem->ContainerName, t1);
        if (t2) memcpy(copia->ProvName, origem->ProvName, t2);
    }
    return sizeof(CRYPT_KEY_PROV_INFO) + t1 + t2;
}

int CertSetCertificateContextProperty(void *handle, uint32_t propId, uint32_t flags, const void *data)
{
    (void)flags;
    if (propId != CERT_KEY_PROV_INFO_PROP_ID) return 0;
    Entrada *e = achar(handle);
    if (e == NULL) {
        e = calloc(1, sizeof(Entrada));
        e->handle = handle;
        e->proxima = lista;
        lista = e;
    }
    free(e->bloco);
    e->bloco = NULL;
    e->tamanho = 0;
    if (data != NULL) {
        e->tamanho = copiar((const CRYPT_KEY_PROV_INFO *)data, NULL);
        e->bloco = malloc(e->tamanho);
        copiar((const CRYPT_KEY_PROV_INFO *)data, e->bloco);
    }
    return 1;
}

int CertGetCertificateContextProperty(void *handle, uint32_t propId, void *data, uint32_t *size)
{
    Entrada *e = achar(handle);
    if (propId != CERT_KEY_PROV_INFO_PROP_ID || e == NULL || e->tamanho == 0) return 0;
    if (data == NULL) {
        *size = (uint32_t)e->tamanho;
        return 1;
    }
    if (*size < e->tamanho) {
        *size = (uint32_t)e->tamanho;
        return 0;
    }
    copiar((const CRYPT_KEY_PROV_INFO *)e->bloco, (unsigned char *)data);
    *size = (uint32_t)e->tamanho;
    return 1;
}
