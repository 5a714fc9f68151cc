/// <summary>
/// Symmetric stream cipher: a 256-entry table is shuffled from the password, then each data byte is
/// XORed with the next keystream byte, so output length equals input length.
/// </summary>
public class RC4
{
    public static byte[] Encrypt(byte[] pwd, byte[] data)
    {
        int a, i, j, t, k;
        int[] s = new int[256];
        int[] key = new int[256];
        byte[] cipher = new byte[data.Length];

        for (i = 0; i < 256; i++)
        {
            // The password repeats to fill 256 slots; an empty password makes the modulo throw
            // DivideByZeroException.
            key[i] = pwd[i % pwd.Length];
            s[i] = i;
        }

        j = i = 0;
        for (; i < 256; i++)
        {
            j = (j + s[i] + key[i]) % 256;
            t = s[i];
            s[i] = s[j];
            s[j] = t;
        }

        for (int x = j = a = i = 0; i < data.Length; i++)
        {
            a++;
            a %= 256;
            j += s[a];
            j %= 256;
            t = s[a];
            s[a] = s[j]; //交换s[a]和s[j]
            s[j] = t;
            t = (s[a] + (s[j] % 256)) % 256;
            k = s[t];
            cipher[i] = (byte)(data[i] ^ k);
        }

        return cipher;
    }

    public static byte[] Decrypt(byte[] pwd, byte[] data)
    {
        // XOR with the same keystream undoes itself, so decryption reuses Encrypt.
        return Encrypt(pwd, data);
    }
}
