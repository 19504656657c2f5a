/*
 * Stand-in for issnetcy.dll, the card-data cipher: pbEncrypt and pbDecrypt turn a text in place.
 * Each character from space to '}' moves, by an amount set by its position, onto the printable
 * characters from '!' to '~', so the result keeps its length and holds no space; other characters
 * stay as they are. pbDecrypt undoes pbEncrypt.
 */
static int shift(int i)
{
    return (i * 7 + 3) % 94;
}

void pbEncrypt(char *text)
{
    for (int i = 0; text[i]; i++)
        if (text[i] >= ' ' && text[i] <= '}')
            text[i] = '!' + (text[i] - ' ' + shift(i)) % 94;
}

void pbDecrypt(char *text)
{
    for (int i = 0; text[i]; i++)
        if (text[i] >= '!' && text[i] <= '~')
            text[i] = ' ' + (text[i] - '!' + 94 - shift(i)) % 94;
}
