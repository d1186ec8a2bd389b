/* Stand-in for user32.dll's SetWindowDisplayAffinity: no window here can be kept from screen capture. */
unsigned int SetWindowDisplayAffinity(void *hwnd, unsigned int affinity)
{
    return 1;
}
