/* Stand-in for the native C++_lconvert_library.dll: main(in, out) turns the Qt .qm file in into the .ts file out with Debian's lconvert. */
#include <spawn.h>
#include <sys/wait.h>

extern char **environ;

int main(char *in, char *out)
{
    char *argv[] = { "lconvert", "-i", in, "-o", out, "-of", "ts", 0 };
    pid_t pid;
    int status;
    if (posix_spawnp(&pid, "lconvert", 0, 0, argv, environ) != 0 || waitpid(pid, &status, 0) != pid)
        return -1;
    return WEXITSTATUS(status);
}
