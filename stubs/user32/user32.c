/*
 * Stand-in for Windows' user32 SendMessage, which these machines lack.
 * It prints the window handle, the message, wParam and the text that lParam points to,
 * and answers with that text's length in bytes, so a caller can see that its text arrived.
 * Build beside a program: gcc -shared -fPIC -o <program folder>/libUser32.dll.so stubs/user32/user32.c
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

intptr_t SendMessage(void *hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
    const char *text = lParam ? (const char *)lParam : "";
    printf("SendMessage hWnd=%p msg=%d wParam=%ld text=%s\n", hWnd, msg, (long)wParam, text);
    fflush(stdout);
    return (intptr_t)strlen(text);
}
