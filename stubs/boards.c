/* Stand-in for the servo boards (a device). Reads what the editor sends from the other end of a
 * socat pseudo-terminal pair and prints one decoded line per packet. It never answers.
 *   FF BID 04 02 SID POS SPEED            -> one servo
 *   FF BID 0E 01 POS0 .. POS11 SPEED      -> one board's 12 servos (one block per present board)
 * Usage: boards PTY */
#include <stdio.h>

int main(int argc, char **argv)
{
    FILE *in;
    int c, i, bid, len, d[255];

    if (argc < 2 || !(in = fopen(argv[1], "rb"))) {
        fprintf(stderr, "usage: boards PTY\n");
        return 1;
    }
    setvbuf(stdout, NULL, _IOLBF, 0);
    while ((c = getc(in)) != EOF) {
        if (c != 0xFF)
            continue;
        /* FF, BID, then the count of the bytes that follow */
        if ((bid = getc(in)) == EOF || (len = getc(in)) == EOF)
            break;
        for (i = 0; i < len && (d[i] = getc(in)) != EOF; i++)
            ;
        if (i < len)
            break;
        if (len == 4 && d[0] == 2) {
            printf("board %d servo %d pos %d speed %d\n", bid, d[1], d[2], d[3]);
        } else if (len == 14 && d[0] == 1) {
            printf("board %d pos", bid);
            for (i = 1; i <= 12; i++)
                printf(" %d", d[i]);
            printf(" speed %d\n", d[13]);
        } else {
            printf("board %d unknown packet of %d bytes\n", bid, len);
        }
    }
    return 0;
}
