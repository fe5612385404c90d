/* Stand-in for the Windows APIs that Mono lacks on Linux: kernel32 GetPrivateProfileStringA (reads an INI file)
   and user32 GetActiveWindow (no active window). Mapped in by the <dllmap> of Win32Native.dll.config. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

void *GetActiveWindow(void)
{
	return 0;
}

static char *trim(char *s)
{
	char *end = s + strlen(s);
	while (isspace((unsigned char)*s)) s++;
	while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
	return s;
}

static int copy_out(const char *value, char *buffer, int size)
{
	int length = (int)strlen(value);
	if (size <= 0) return 0;
	if (length > size - 1) length = size - 1;
	memcpy(buffer, value, length);
	buffer[length] = 0;
	return length;
}

int GetPrivateProfileStringA(const char *section, const char *key, const char *def, char *buffer, int size, const char *file)
{
	char line[4096], fallback[4096];
	int inSection = 0;
	FILE *f = fopen(file, "r");
	while (f && fgets(line, sizeof line, f))
	{
		char *s = trim(line), *eq;
		size_t n = strlen(s);
		if (*s == '[' && s[n - 1] == ']')
		{
			s[n - 1] = 0;
			inSection = strcasecmp(trim(s + 1), section) == 0;
		}
		else if (inSection && (eq = strchr(s, '=')) != NULL)
		{
			*eq = 0;
			if (strcasecmp(trim(s), key) == 0)
			{
				char *value = trim(eq + 1);
				n = strlen(value);
				if (n > 1 && (*value == '"' || *value == '\'') && value[n - 1] == *value)
				{
					value[n - 1] = 0;
					value++;
				}
				fclose(f);
				return copy_out(value, buffer, size);
			}
		}
	}
	if (f) fclose(f);
	snprintf(fallback, sizeof fallback, "%s", def ? def : "");
	return copy_out(trim(fallback), buffer, size);
}
