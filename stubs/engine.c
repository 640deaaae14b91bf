/* Stand-in for the native engine.dll: get_move hands the position to Debian's stockfish over UCI,
   searches to the given depth and returns its move as from<<6 | to | promotion<<12, with the
   squares numbered a8 = 0 to h1 = 63 and the piece codes of AIChessEngine. */
#include <stdio.h>
#include <string.h>
#include <ctype.h>
#include <unistd.h>
#include <sys/wait.h>

#define STOCKFISH "/usr/games/stockfish"
#define EMPTY 6

static const char letters[] = "pnbrqk";	/* PAWN, KNIGHT, BISHOP, ROOK, QUEEN, KING */

static int square(const char *s)
{
	return (s[0] - 'a') + (('8' - s[1]) << 3);
}

int get_move(int *colors, int *pieces, int side, int castle, int ep, int depth)
{
	char fen[128], line[8192], *f = fen;
	int sq, empty = 0, move = -1, in[2], out[2];
	pid_t pid;
	FILE *to, *from;

	for (sq = 0; sq < 64; sq++) {
		if (sq > 0 && sq % 8 == 0) {
			if (empty)
				*f++ = '0' + empty;
			empty = 0;
			*f++ = '/';
		}
		if (colors[sq] == EMPTY) {
			empty++;
			continue;
		}
		if (empty)
			*f++ = '0' + empty;
		empty = 0;
		*f++ = colors[sq] == 0 ? toupper(letters[pieces[sq]]) : letters[pieces[sq]];
	}
	if (empty)
		*f++ = '0' + empty;
	f += sprintf(f, " %c ", side == 0 ? 'w' : 'b');
	if (castle & 1) *f++ = 'K';
	if (castle & 2) *f++ = 'Q';
	if (castle & 4) *f++ = 'k';
	if (castle & 8) *f++ = 'q';
	if (castle == 0) *f++ = '-';
	if (ep >= 0)
		sprintf(f, " %c%c 0 1", 'a' + (ep & 7), '8' - (ep >> 3));
	else
		strcpy(f, " - 0 1");

	if (pipe(in) || pipe(out))
		return -1;
	pid = fork();
	if (pid == 0) {
		dup2(in[0], 0);
		dup2(out[1], 1);
		close(in[0]); close(in[1]); close(out[0]); close(out[1]);
		execl(STOCKFISH, "stockfish", (char *) NULL);
		_exit(127);
	}
	close(in[0]);
	close(out[1]);
	to = fdopen(in[1], "w");
	from = fdopen(out[0], "r");
	fprintf(to, "position fen %s\ngo depth %d\n", fen, depth);
	fflush(to);
	while (fgets(line, sizeof line, from))
		if (strncmp(line, "bestmove ", 9) == 0) {
			if (isalpha((unsigned char) line[9])) {
				move = (square(line + 9) << 6) | square(line + 11);
				if (isalpha((unsigned char) line[13]))
					move |= (int) (strchr(letters, line[13]) - letters) << 12;
			}
			break;
		}
	fputs("quit\n", to);
	fclose(to);
	fclose(from);
	waitpid(pid, NULL, 0);
	return move;
}
