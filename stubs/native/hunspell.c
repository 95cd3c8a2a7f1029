/* Stand-in for the native Hunspellv1.1.4.dll that src/Hunspell/Library.cs loads: the five functions
   it binds, over Debian's libhunspell. */
#include <hunspell/hunspell.h>

void *hunspell_initialize(const char *affFile, const char *dictFile)
{
    return Hunspell_create(affFile, dictFile);
}

void hunspell_uninitialize(void *handle)
{
    Hunspell_destroy(handle);
}

int hunspell_spell(void *handle, const char *word)
{
    return Hunspell_spell(handle, word) != 0;
}

int hunspell_suggest(void *handle, const char *word, char ***suggestions)
{
    return Hunspell_suggest(handle, suggestions, word);
}

int hunspell_suggest_free(void *handle, char **suggestions, int count)
{
    Hunspell_free_list(handle, &suggestions, count);
    return 0;
}
