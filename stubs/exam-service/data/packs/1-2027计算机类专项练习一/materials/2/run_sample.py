from answer import solve

if __name__ == "__main__":
    print(solve(10), "(expected 30)")
