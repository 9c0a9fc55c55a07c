/*
 * Stand-in for Windows' msi.dll (Windows Installer) on machines without Windows.
 * It exports the functions the TalviDex.Model example calls, with the character sets its
 * declarations marshal (Mono: CharSet.Auto and no CharSet as UTF-8 -> the "A" exports,
 * CharSet.Unicode as UTF-16 -> the "W" export), and answers from a product table file
 * named by the environment variable MSI_PRODUCT_TABLE.
 *
 * Table: one product per line, fields separated by blanks, '#' starts a comment:
 *   {UPGRADE-CODE}  {PRODUCT-CODE}  STATE  VERSION
 * STATE is an INSTALLSTATE name of msi.h without its prefix: DEFAULT (installed for this
 * user), ADVERTISED or ABSENT (installed for another user).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <stdint.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_UNKNOWN_PROPERTY 1608
#define ERROR_BAD_CONFIGURATION 1610

#define INSTALLSTATE_BADCONFIG (-6)
#define INSTALLSTATE_INVALIDARG (-2)
#define INSTALLSTATE_UNKNOWN (-1)
#define INSTALLSTATE_ADVERTISED 1
#define INSTALLSTATE_ABSENT 2
#define INSTALLSTATE_DEFAULT 5

#define GUID_LENGTH 38

typedef struct
{
    char upgrade_code[GUID_LENGTH + 1];
    char product_code[GUID_LENGTH + 1];
    int state;
    char version[64];
} product;

/* A braced GUID: {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}. */
static int is_guid(const char *s)
{
    int i;
    if (s == NULL || strlen(s) != GUID_LENGTH || s[0] != '{' || s[GUID_LENGTH - 1] != '}')
        return 0;
    for (i = 1; i < GUID_LENGTH - 1; i++)
    {
        if (i == 9 || i == 14 || i == 19 || i == 24)
        {
            if (s[i] != '-')
                return 0;
        }
        else if (!isxdigit((unsigned char)s[i]))
            return 0;
    }
    return 1;
}

static int parse_state(const char *s)
{
    if (strcasecmp(s, "DEFAULT") == 0)
        return INSTALLSTATE_DEFAULT;
    if (strcasecmp(s, "ADVERTISED") == 0)
        return INSTALLSTATE_ADVERTISED;
    if (strcasecmp(s, "ABSENT") == 0)
        return INSTALLSTATE_ABSENT;
    return INSTALLSTATE_UNKNOWN;
}

static FILE *open_table(void)
{
    const char *path = getenv("MSI_PRODUCT_TABLE");
    return path != NULL && *path != '\0' ? fopen(path, "r") : NULL;
}

/* Reads the next well-formed product line; returns 0 at the end of the table. */
static int next_product(FILE *table, product *p)
{
    char line[512], upgrade[64], code[64], state[32];
    while (fgets(line, sizeof line, table) != NULL)
    {
        char *hash = strchr(line, '#');
        if (hash != NULL)
            *hash = '\0';
        if (sscanf(line, "%63s %63s %31s %63s", upgrade, code, state, p->version) != 4)
            continue;
        if (!is_guid(upgrade) || !is_guid(code) || (p->state = parse_state(state)) == INSTALLSTATE_UNKNOWN)
            continue;
        strcpy(p->upgrade_code, upgrade);
        strcpy(p->product_code, code);
        return 1;
    }
    return 0;
}

/* Finds the product with the given code; returns 0 when the table does not list it. */
static int find_product(FILE *table, const char *product_code, product *p)
{
    while (next_product(table, p))
    {
        if (strcasecmp(p->product_code, product_code) == 0)
            return 1;
    }
    return 0;
}

/* Narrows a UTF-16 string of ASCII text (codes, property names); other characters become '?'. */
static void narrow(const uint16_t *w, char *s, size_t size)
{
    size_t i;
    for (i = 0; i + 1 < size && w[i] != 0; i++)
        s[i] = w[i] < 0x80 ? (char)w[i] : '?';
    s[i] = '\0';
}

unsigned int MsiEnumRelatedProductsA(const char *upgrade_code, unsigned int reserved, unsigned int index, char *product_buf)
{
    FILE *table;
    product p;
    unsigned int n = 0;
    if (!is_guid(upgrade_code) || reserved != 0 || product_buf == NULL)
        return ERROR_INVALID_PARAMETER;
    if ((table = open_table()) == NULL)
        return ERROR_BAD_CONFIGURATION;
    while (next_product(table, &p))
    {
        if (strcasecmp(p.upgrade_code, upgrade_code) == 0 && n++ == index)
        {
            fclose(table);
            strcpy(product_buf, p.product_code);
            return ERROR_SUCCESS;
        }
    }
    fclose(table);
    return ERROR_NO_MORE_ITEMS;
}

int MsiQueryProductStateA(const char *product_code)
{
    FILE *table;
    product p;
    int found;
    if (!is_guid(product_code))
        return INSTALLSTATE_INVALIDARG;
    if ((table = open_table()) == NULL)
        return INSTALLSTATE_BADCONFIG;
    found = find_product(table, product_code, &p);
    fclose(table);
    return found ? p.state : INSTALLSTATE_UNKNOWN;
}

/* Only the property the example reads, "VersionString", is known. */
unsigned int MsiGetProductInfoW(const uint16_t *product_code, const uint16_t *property, uint16_t *value_buf, unsigned int *value_len)
{
    FILE *table;
    product p;
    char code[GUID_LENGTH + 2], name[64];
    size_t i, length;
    int found;
    if (product_code == NULL || property == NULL || (value_buf != NULL && value_len == NULL))
        return ERROR_INVALID_PARAMETER;
    narrow(product_code, code, sizeof code);
    narrow(property, name, sizeof name);
    if (!is_guid(code))
        return ERROR_INVALID_PARAMETER;
    if ((table = open_table()) == NULL)
        return ERROR_BAD_CONFIGURATION;
    found = find_product(table, code, &p);
    fclose(table);
    if (!found)
        return ERROR_UNKNOWN_PRODUCT;
    if (strcmp(name, "VersionString") != 0)
        return ERROR_UNKNOWN_PROPERTY;
    length = strlen(p.version);
    if (value_buf == NULL)
    {
        if (value_len != NULL)
            *value_len = (unsigned int)length;
        return ERROR_SUCCESS;
    }
    if (*value_len <= length)
    {
        *value_len = (unsigned int)length;
        return ERROR_MORE_DATA;
    }
    for (i = 0; i <= length; i++)
        value_buf[i] = (unsigned char)p.version[i];
    *value_len = (unsigned int)length;
    return ERROR_SUCCESS;
}
