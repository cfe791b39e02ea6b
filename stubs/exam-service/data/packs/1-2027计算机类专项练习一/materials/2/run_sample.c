#include <stdio.h>
int solve(int n);
int main(void) {
    printf("%d (expected 30)\n", solve(10));
    return 0;
}
